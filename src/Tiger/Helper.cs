#region Using directives
using System;
using System.Windows.Forms;
#endregion 

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Class implements helper methods.
    /// </summary>
    public class Helper
    {
        #region Methods 

        /// <summary>
        /// Method generates the error message from all inner exceptions in exception.
        /// </summary>
        /// <param name="exception">Is the reference to the exception.</param>
        /// <returns> Returns the concatenated error message.</returns>
        public static string GetInnerErrors(Exception exception)
        {

            string outputMsg = "";
            while (exception != null)
            {
                if (outputMsg.Equals("") && !exception.Message.Equals(""))
                    outputMsg = exception.Message + "\n";
                else if (!exception.Message.Equals(""))
                    outputMsg += "\n" + exception.Message;
                exception = exception.InnerException;
            }
            return outputMsg;

        }
        #endregion 
    }
}
