// Stand-in for the SAP Business One UI API, written for this project's tests and example; not
// SAP's code. The DI company (a SAPbobsCOM.Company over SQLite) is handed in, so this assembly
// needs no reference to SAPbobsCOM.
namespace SAPbouiCOM
{
    public class Application
    {
        public Application(object diCompany)
        {
            Company = new Company(diCompany);
        }

        public Company Company { get; private set; }
    }

    public class Company
    {
        private readonly object myDICompany;

        internal Company(object diCompany)
        {
            myDICompany = diCompany;
        }

        /// <summary>
        /// The DI company given to the Application.
        /// </summary>
        public object GetDICompany()
        {
            return myDICompany;
        }
    }

    public enum BoFieldsType
    {
        ft_NotDefined,
        ft_Text,
        ft_AlphaNumeric,
        ft_Integer,
        ft_Float,
        ft_Date
    }
}
