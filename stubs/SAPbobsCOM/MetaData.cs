// Stand-in for the SAP Business One DI API over SQLite, written for this project's tests and
// example; not SAP's code. These classes only hold what callers set; none touches the database.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    public class ValidValue
    {
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class ValidValues : IEnumerable<ValidValue>
    {
        private readonly List<ValidValue> myValues = new List<ValidValue>();

        public void Add(string value, string description)
        {
            myValues.Add(new ValidValue { Value = value, Description = description });
        }

        public IEnumerator<ValidValue> GetEnumerator()
        {
            return myValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Value and Description act on the current line. A fresh, unsaved line is current at first
    /// and after each Add, which appends the current line's values; SetCurrentLine(i) moves to an
    /// added line.
    /// </summary>
    public class ValidValuesMD
    {
        private readonly List<ValidValue> myLines = new List<ValidValue>();
        private ValidValue myCurrent = new ValidValue();

        public int Count
        {
            get { return myLines.Count; }
        }

        public void SetCurrentLine(int lineNum)
        {
            if (lineNum < 0 || lineNum >= myLines.Count) throw new ArgumentOutOfRangeException("lineNum");
            myCurrent = myLines[lineNum];
        }

        public string Value
        {
            get { return myCurrent.Value; }
            set { myCurrent.Value = value; }
        }

        public string Description
        {
            get { return myCurrent.Description; }
            set { myCurrent.Description = value; }
        }

        public void Add()
        {
            myLines.Add(new ValidValue { Value = myCurrent.Value, Description = myCurrent.Description });
            myCurrent = new ValidValue();
        }
    }

    public class UserFieldsMD
    {
        public UserFieldsMD()
        {
            ValidValues = new ValidValuesMD();
        }

        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public int EditSize { get; set; }
        public string LinkedTable { get; set; }
        public BoYesNoEnum Mandatory { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public BoFldSubTypes SubType { get; set; }
        public string TableName { get; set; }
        public BoFieldTypes Type { get; set; }
        public ValidValuesMD ValidValues { get; private set; }
    }

    public class Currencies
    {
        public RoundingSysEnum Rounding { get; set; }
        public CurrenciesDecimalsEnum Decimals { get; set; }
    }
}
