/*
 * Holds up to three text lines and a line count for an MRZ, each readable and writable through a
 * property; the constructor stores its arguments exactly as given.
 */
using TORRADOR.Readers.FullPage;

namespace ReaderExpoCore.Source.Reader
{
    public class MRZ
    {
        private string prLine1;
        private string prLine2;
        private string prLine3;
        /// <summary>
        /// Stored apart from the strings and never checked against them, so it can disagree with
        /// how many lines are actually set.
        /// </summary>
        private int prLines;

        public MRZ(string aLine1, string aLine2, string aLine3, int aLines)
        {
            prLine1 = aLine1;
            prLine2 = aLine2;
            prLine3 = aLine3;
            prLines = aLines;
        }

        public string Line1
        {
            get { return prLine1; }
            set { prLine1 = value; }
        }

        public string Line2
        {
            get { return prLine2; }
            set { prLine2 = value; }
        }

        public string Line3
        {
            get { return prLine3; }
            set { prLine3 = value; }
        }

        public int Lines
        {
            get { return prLines; }
            set { prLines = value; }
        }
    }
}
