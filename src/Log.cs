/*
 * Records progress lines for named steps into one shared UTF-8 log file and shows an error dialog
 * for unhandled exceptions. Each instance tracks one step: the constructor writes "start",
 * CheckCall or the Exception methods set the outcome, and TrackEnd writes "end: OK" or "end:
 * ERROR" with any reason and returns that outcome. The static fields are settings shared by all
 * instances, and nothing is written until some instance calls EnableLogging.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DocUpdate
{
    class Log
    {
        #region Constants

        public static string sLogFile = "global.log";
        public static bool bShowDialog = true;
        public static int bDialogDetailsLevel = 1;
        public static string sMsgBoxCaption = Application.ProductName;

        #endregion

        #region Private members

        private string sStep;
        public string sMsgExceptionGeneric;

        /// <summary>
        /// Defaults to false, so TrackEnd reports ERROR unless CheckCall(true) ran first.
        /// </summary>
        private bool bSuccessful;
        private string sErrorReason = null;

        /// <summary>
        /// Starts true, so "start" lines written by constructors before EnableLogging are dropped;
        /// once any instance clears it, every instance logs.
        /// </summary>
        private static bool bLogDisabled = true;

        #endregion

        #region Constructors

        public Log(string sStep, string sMsgExceptionGeneric)
        {
            this.sStep = sStep;
            this.sMsgExceptionGeneric = sMsgExceptionGeneric;
            this.TrackMessage("start");
        }

        public Log()
        {
            this.sStep = "general";
            this.sMsgExceptionGeneric = "The program has encountered a fatal error and must be terminated.";
            this.TrackMessage("start");
        }

        #endregion

        #region Public methods

        public void EnableLogging(bool bOverwriteLog)
        {
            bool bPreviousStateLogging = Log.bLogDisabled;

            Log.bLogDisabled = false;

            // Passes "first entry" only when logging was disabled until now, so the blank line and
            // version header are written once when logging switches on, and bOverwriteLog
            // truncates the file only on that entry.
            this.TrackMessage("start", bPreviousStateLogging, bOverwriteLog);
        }

        /// <summary>
        /// Tracks the ending of an operation and returns its success
        /// </summary>
        /// <returns>Returns true if the operation was successful or false otherwise.</returns>
        public bool TrackEnd()
        {
            // track the end of the function
            string sMsg;

            if (this.bSuccessful)
            {
                sMsg = "end: OK";
            }
            else
            {
                sMsg = "end: ERROR";
            }

            // in case there is an error reason
            if (this.sErrorReason != null)
            {
                sMsg = sMsg + ": " + this.sErrorReason;
            }

            // track
            this.TrackMessage(sMsg);

            // return the success
            return this.bSuccessful;
        }

        public void TrackMessage(string sMsg)
        {
            this.TrackMessage(sMsg, false, false);
        }

        public void TrackMessage(string sMsg, bool bFirstEntry, bool bOverwriteLog)
        {
            // do not log
            if (Log.bLogDisabled) return;

            // else, log (logging failures are ignored)
            try
            {
                StreamWriter outFile = null;
                try
                {
                    // open the log file
                    if (bOverwriteLog && (bFirstEntry != false))
                    {
                        outFile = new StreamWriter(Log.sLogFile, false, Encoding.UTF8);
                    }
                    else
                    {
                        outFile = new StreamWriter(Log.sLogFile, true, Encoding.UTF8);
                    }

                    if (bFirstEntry)
                    {
                        outFile.WriteLine("");
                        outFile.WriteLine(DateTime.Now + ", " + Application.ProductName + " v" + Application.ProductVersion);
                    }

                    // add the message to the log file
                    outFile.WriteLine(DateTime.Now + ", " + this.sStep + ", " + sMsg);
                }
                finally
                {
                    // close the log file
                    if (outFile != null) outFile.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only records the outcome; the reason is written later, when TrackEnd appends it to the
        /// end line.
        /// </summary>
        public void ExceptionManaged(string sErrorReason)
        {
            this.bSuccessful = false;
            this.sErrorReason = sErrorReason;
        }

        public void ExceptionUnhandled(Exception ex)
        {
            this.bSuccessful = false;
            this.sErrorReason = "Unhandled exception";
     
            // Log the error
            this.TrackMessage("exception(" + ex.GetType().Name + "): " + ex.Message);
            this.TrackMessage("====== Stack (start) ======\n" + ex.StackTrace);
            this.TrackMessage("====== Stack (end) ======");

            // Display the error
            if (Log.bShowDialog)
            {
                string sDetail = String.Empty;
                // Level 0 shows only the generic text, level 1 adds the exception message, and
                // level 2 or more also adds the type name and stack trace.
                if (Log.bDialogDetailsLevel > 0)
                {
                    sDetail = "\n\n" + ex.Message;
                    if (Log.bDialogDetailsLevel > 1)
                    {
                        sDetail = sDetail + "\n\nType: " + ex.GetType().Name;
                        sDetail = sDetail + "\nTrace:\n" + ex.StackTrace;
                    }
                }
                MessageBox.Show(this.sMsgExceptionGeneric + sDetail, Log.sMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public bool CheckCall(bool bSuccessful)
        {
            return this.CheckCall(bSuccessful, (string)null);
        }
        /// <summary>
        /// Overwrites both outcome and reason, so CheckCall(true) after an earlier failure clears
        /// that failure and TrackEnd then reports OK.
        /// </summary>
        public bool CheckCall(bool bSuccessful, string sErrorReason)
        {
            this.bSuccessful = bSuccessful;
            this.sErrorReason = sErrorReason;

            return this.bSuccessful;
        }
        #endregion
    }
}
