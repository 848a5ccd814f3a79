using System;
using System.Windows.Forms;
using ZedGraph;

namespace Ant_HR_App
{
    public partial class MainForm : Form
    {
        // Stamp of the running session, set by ANTObject; the session's data files are named by it.
        public static DateTime dateForName;
    }

    public class DebugDB : EventArgs
    {
        public String dbg;

        public DebugDB(String dbg_arg)
        {
            dbg = dbg_arg;
        }
    }
    public class UserPassReturn : EventArgs
    {
        public String user;
        public String pass;
        public int HRdeviceID;
        public Boolean uploadData;

        public UserPassReturn(String usr_arg, String pass_arg, String HRdeviceID_arg)
        {
            user = usr_arg;
            pass = pass_arg;
            try{
                HRdeviceID = short.Parse(HRdeviceID_arg);
            }
            catch (Exception) { }
        }
    }

    public class SessionTable : EventArgs
    {
        public System.Data.DataTable Sessions;

        public SessionTable(System.Data.DataTable Sessions_arg)
        {
            Sessions = Sessions_arg;
        }
    }
    public class RRdataTable : EventArgs
    {
        public System.Data.DataTable RRdata;

        public RRdataTable(System.Data.DataTable RRdata_arg)
        {
            RRdata = RRdata_arg;
        }
    }
    public class EventDataTable : EventArgs
    {
        public System.Data.DataTable EventData;

        public EventDataTable(System.Data.DataTable EventData_arg)
        {
            EventData = EventData_arg;
        }
    }

    public class ExperimentsDataTable : EventArgs
    {
        public System.Data.DataTable ExperimentsData;

        public ExperimentsDataTable(System.Data.DataTable ExperimentsData_arg)
        {
            ExperimentsData = ExperimentsData_arg;
        }
    }
}
