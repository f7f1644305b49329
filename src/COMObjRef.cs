/*
 * Wraps one COM object as T and releases it in Dispose, so a DI API business object can live in a
 * using block; it is fetched from a company or transaction, or cast from a given object.
 */
using System;
using SAPbobsCOM;
using BxDALInterfaces;
using System.Runtime.InteropServices;

namespace BxDALforSBODIAPI
{
    public class COMObjRef<T> : IDisposable
    {
        private T myCOMObject;

        public T Obj
        {
            get { return myCOMObject; }
        }

        public COMObjRef(Company c, BoObjectTypes t)
            : this(c.GetBusinessObject(t))
        { }

        /// <summary>
        /// Throws InvalidCastException unless tx is a BxSBODITransaction, whose Company supplies
        /// the object.
        /// </summary>
        public COMObjRef(BxISBODITransaction tx, BoObjectTypes t)
            : this(((BxSBODITransaction)tx).Company, t)
        { }

        public COMObjRef(object comObject)
        {
            try
            {
                myCOMObject = (T)comObject;
            }
            catch (Exception e)
            {
                // The field is still empty, so the passed object is released here.
                if (comObject != null && Marshal.IsComObject(comObject))
                    Marshal.ReleaseComObject(comObject);
                Dispose();
                throw e;
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (myCOMObject != null && Marshal.IsComObject(myCOMObject))
                Marshal.ReleaseComObject(myCOMObject);

            // Clearing the field makes a second Dispose call release nothing.
            myCOMObject = default(T);
        }

        #endregion
    }
}
