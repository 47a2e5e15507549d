/*
 * Appends timestamped lines to a text file and echoes each one to the console. Every Log call
 * opens the file in append mode, writes one line and closes it again, so no writer stays open
 * between calls. ScopeBeg and ScopeEnd add and remove a three-space indent for the lines that
 * follow.
 */
using System;
using System.IO;
using System.Threading;

namespace Alvetro.Utils {
  public class LogFile        {

    private StreamWriter sw;
    private string m_sFile  = null;
    private string m_sIndent    = "";

    public LogFile(string sFile, bool bRelative)        {

      m_sFile  = sFile;
      if( bRelative ) {

        string sProgramDataFolder = EUtil.GetProgramDataFolder();
        // A relative name is joined to the program data folder with a backslash separator.
        m_sFile  = sProgramDataFolder + "\\" + sFile;
      }

      // Constructing the object already writes a blank line and "Opening log" to the file.
      Log("");
      Log("Opening log");
    }

    //*********************************************************************

    public void Close()        {

      string sMessage;

      // A non-empty indent means ScopeBeg calls were left without matching ScopeEnd calls, so the
      // indent is cleared and a warning is logged instead.
      if( m_sIndent.Length > 0 ) {

        m_sIndent    = "";
        sMessage  = "Log is closing within a scope!";
      }
      else {

        sMessage  = "Closing log";
      }

      Log(sMessage);
    }

    //*********************************************************************

    public void LogSuccess(string sMessage, bool bSuccess) {

      Log(sMessage + 
          " => " + 
          (bSuccess ? "OK" : "FAIL")
          );
    }

    //*********************************************************************

    public void Log(string sMessage)        {

      // The lock on this instance makes each line's formatting and file write happen one at a
      // time.
      lock (this) {
        DateTime dt  = DateTime.Now;
        int    iYear  = dt.Year;
        int    iMonth  = dt.Month;
        int    iDay  = dt.Day   ;
        int    iHour  = dt.Hour  ;
        int    iMin  = dt.Minute;
        int    iSec  = dt.Second;

        string sDBMessage    = String.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} ",
                                            iYear, iMonth, iDay,
                                            iHour, iMin,   iSec
                                            ) + m_sIndent + sMessage;

        // Up to five attempts, 500 ms apart; if all fail the line is missing from the file but is
        // still printed to the console.
        for( int i = 0 ; i < 5 ; i++ ) {
          try {
            sw = new StreamWriter(m_sFile, true);
            sw.WriteLine(sDBMessage);
            sw.Close();
            break;
          }
          catch(Exception) {
            Thread.Sleep(500);
          }
        }

        Console.WriteLine(sDBMessage);
      }
    }

    //*********************************************************************

    public void ScopeBeg(string sName) {

      this.Log(sName);
      m_sIndent += "   ";        
    }

    //*********************************************************************

    public void ScopeEnd() {

      // Each call removes three characters, so calling it with fewer than three indent characters
      // throws ArgumentOutOfRangeException.
      m_sIndent = m_sIndent.Substring(0, m_sIndent.Length-3);
    }

    //*********************************************************************

    public void OpenDefaultEditor()        {

      EProcess.Start(m_sFile);
    }
  }
}
