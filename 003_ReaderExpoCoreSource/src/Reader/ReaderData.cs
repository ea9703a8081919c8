/*
 * Pairs a DataType tag with a payload held as Object; because this is a struct, setting a property
 * on a copy leaves the original value unchanged.
 */
using System;
using TORRADOR.Readers.FullPage;

namespace ReaderExpoCore.Source.Reader
{
    public struct ReaderData
    {
        private DataType prDataType;
        private Object prData;

        public ReaderData(DataType aDataType, Object aData)
        {
            prDataType = aDataType;
            prData = aData;
        }

        public DataType DataType
        {
            get { return prDataType; }
            set { prDataType = value; }
        }

        public Object Data
        {
            get { return prData; }
            set { prData = value; }
        }
    }
}
