namespace Ant_HR_App
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelUser = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.checkBoxHR = new System.Windows.Forms.CheckBox();
            this.textBoxHRNumber = new System.Windows.Forms.TextBox();
            this.checkBoxFP = new System.Windows.Forms.CheckBox();
            this.textBoxFPNumber = new System.Windows.Forms.TextBox();
            this.labelNote = new System.Windows.Forms.Label();
            this.textBoxNote = new System.Windows.Forms.TextBox();
            this.labelExperiment = new System.Windows.Forms.Label();
            this.comboBoxExperiment = new System.Windows.Forms.ComboBox();
            this.buttonExperiments = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.labelHR = new System.Windows.Forms.Label();
            this.labelMissed = new System.Windows.Forms.Label();
            this.labelSteps = new System.Windows.Forms.Label();
            this.labelCadence = new System.Windows.Forms.Label();
            this.textBoxEvent = new System.Windows.Forms.TextBox();
            this.buttonAddEvent = new System.Windows.Forms.Button();
            this.labelA = new System.Windows.Forms.Label();
            this.textBoxA = new System.Windows.Forms.TextBox();
            this.labelB = new System.Windows.Forms.Label();
            this.textBoxB = new System.Windows.Forms.TextBox();
            this.buttonSetBaseLine = new System.Windows.Forms.Button();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageRecording = new System.Windows.Forms.TabPage();
            this.zedGraphRecording = new ZedGraph.ZedGraphControl();
            this.zedGraphStress = new ZedGraph.ZedGraphControl();
            this.tabPageServer = new System.Windows.Forms.TabPage();
            this.buttonCloseSessions = new System.Windows.Forms.Button();
            this.buttonSessions = new System.Windows.Forms.Button();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.dataGridViewSessions = new System.Windows.Forms.DataGridView();
            this.listBoxEvents = new System.Windows.Forms.ListBox();
            this.zedGraphSession = new ZedGraph.ZedGraphControl();
            this.timerLog = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelUser
            // 
            this.labelUser.Location = new System.Drawing.Point(12, 15);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(70, 20);
            this.labelUser.Text = "User";
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(90, 12);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(120, 22);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(12, 43);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(70, 20);
            this.labelPassword.Text = "Password";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(90, 40);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(120, 22);
            this.textBoxPassword.PasswordChar = '*';
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(215, 12);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(75, 50);
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // checkBoxHR
            // 
            this.checkBoxHR.Location = new System.Drawing.Point(12, 68);
            this.checkBoxHR.Name = "checkBoxHR";
            this.checkBoxHR.Size = new System.Drawing.Size(95, 24);
            this.checkBoxHR.Text = "Heart strap";
            this.checkBoxHR.Checked = true;
            // 
            // textBoxHRNumber
            // 
            this.textBoxHRNumber.Location = new System.Drawing.Point(110, 68);
            this.textBoxHRNumber.Name = "textBoxHRNumber";
            this.textBoxHRNumber.Size = new System.Drawing.Size(80, 22);
            this.textBoxHRNumber.Text = "0";
            // 
            // checkBoxFP
            // 
            this.checkBoxFP.Location = new System.Drawing.Point(12, 96);
            this.checkBoxFP.Name = "checkBoxFP";
            this.checkBoxFP.Size = new System.Drawing.Size(95, 24);
            this.checkBoxFP.Text = "Foot pod";
            // 
            // textBoxFPNumber
            // 
            this.textBoxFPNumber.Location = new System.Drawing.Point(110, 96);
            this.textBoxFPNumber.Name = "textBoxFPNumber";
            this.textBoxFPNumber.Size = new System.Drawing.Size(80, 22);
            this.textBoxFPNumber.Text = "0";
            // 
            // labelNote
            // 
            this.labelNote.Location = new System.Drawing.Point(12, 127);
            this.labelNote.Name = "labelNote";
            this.labelNote.Size = new System.Drawing.Size(70, 20);
            this.labelNote.Text = "Note";
            // 
            // textBoxNote
            // 
            this.textBoxNote.Location = new System.Drawing.Point(90, 124);
            this.textBoxNote.Name = "textBoxNote";
            this.textBoxNote.Size = new System.Drawing.Size(200, 22);
            // 
            // labelExperiment
            // 
            this.labelExperiment.Location = new System.Drawing.Point(12, 155);
            this.labelExperiment.Name = "labelExperiment";
            this.labelExperiment.Size = new System.Drawing.Size(75, 20);
            this.labelExperiment.Text = "Experiment";
            // 
            // comboBoxExperiment
            // 
            this.comboBoxExperiment.Location = new System.Drawing.Point(90, 152);
            this.comboBoxExperiment.Name = "comboBoxExperiment";
            this.comboBoxExperiment.Size = new System.Drawing.Size(112, 22);
            this.comboBoxExperiment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // 
            // buttonExperiments
            // 
            this.buttonExperiments.Location = new System.Drawing.Point(206, 150);
            this.buttonExperiments.Name = "buttonExperiments";
            this.buttonExperiments.Size = new System.Drawing.Size(84, 26);
            this.buttonExperiments.Text = "Experiments";
            this.buttonExperiments.Click += new System.EventHandler(this.buttonExperiments_Click);
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(12, 180);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(90, 26);
            this.buttonStart.Text = "Start";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new System.Drawing.Point(110, 180);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(90, 26);
            this.buttonStop.Text = "Stop";
            this.buttonStop.Enabled = false;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // labelHR
            // 
            this.labelHR.Location = new System.Drawing.Point(12, 214);
            this.labelHR.Name = "labelHR";
            this.labelHR.Size = new System.Drawing.Size(130, 20);
            this.labelHR.Text = "HR: -";
            // 
            // labelMissed
            // 
            this.labelMissed.Location = new System.Drawing.Point(150, 214);
            this.labelMissed.Name = "labelMissed";
            this.labelMissed.Size = new System.Drawing.Size(140, 20);
            this.labelMissed.Text = "Missed: 0";
            // 
            // labelSteps
            // 
            this.labelSteps.Location = new System.Drawing.Point(12, 236);
            this.labelSteps.Name = "labelSteps";
            this.labelSteps.Size = new System.Drawing.Size(130, 20);
            this.labelSteps.Text = "Steps: -";
            // 
            // labelCadence
            // 
            this.labelCadence.Location = new System.Drawing.Point(150, 236);
            this.labelCadence.Name = "labelCadence";
            this.labelCadence.Size = new System.Drawing.Size(140, 20);
            this.labelCadence.Text = "Cadence: -";
            // 
            // textBoxEvent
            // 
            this.textBoxEvent.Location = new System.Drawing.Point(12, 262);
            this.textBoxEvent.Name = "textBoxEvent";
            this.textBoxEvent.Size = new System.Drawing.Size(190, 22);
            // 
            // buttonAddEvent
            // 
            this.buttonAddEvent.Location = new System.Drawing.Point(210, 260);
            this.buttonAddEvent.Name = "buttonAddEvent";
            this.buttonAddEvent.Size = new System.Drawing.Size(80, 26);
            this.buttonAddEvent.Text = "Add event";
            this.buttonAddEvent.Enabled = false;
            this.buttonAddEvent.Click += new System.EventHandler(this.buttonAddEvent_Click);
            // 
            // labelA
            // 
            this.labelA.Location = new System.Drawing.Point(12, 295);
            this.labelA.Name = "labelA";
            this.labelA.Size = new System.Drawing.Size(15, 20);
            this.labelA.Text = "a";
            // 
            // textBoxA
            // 
            this.textBoxA.Location = new System.Drawing.Point(30, 292);
            this.textBoxA.Name = "textBoxA";
            this.textBoxA.Size = new System.Drawing.Size(70, 22);
            // 
            // labelB
            // 
            this.labelB.Location = new System.Drawing.Point(105, 295);
            this.labelB.Name = "labelB";
            this.labelB.Size = new System.Drawing.Size(15, 20);
            this.labelB.Text = "b";
            // 
            // textBoxB
            // 
            this.textBoxB.Location = new System.Drawing.Point(122, 292);
            this.textBoxB.Name = "textBoxB";
            this.textBoxB.Size = new System.Drawing.Size(70, 22);
            // 
            // buttonSetBaseLine
            // 
            this.buttonSetBaseLine.Location = new System.Drawing.Point(200, 290);
            this.buttonSetBaseLine.Name = "buttonSetBaseLine";
            this.buttonSetBaseLine.Size = new System.Drawing.Size(90, 26);
            this.buttonSetBaseLine.Text = "Set base line";
            this.buttonSetBaseLine.Enabled = false;
            this.buttonSetBaseLine.Click += new System.EventHandler(this.buttonSetBaseLine_Click);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Location = new System.Drawing.Point(12, 324);
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.Size = new System.Drawing.Size(278, 330);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // tabControl
            // 
            this.tabControl.Location = new System.Drawing.Point(300, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.Size = new System.Drawing.Size(680, 642);
            this.tabControl.Controls.Add(this.tabPageRecording);
            this.tabControl.Controls.Add(this.tabPageServer);
            this.tabControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // 
            // tabPageRecording
            // 
            this.tabPageRecording.Location = new System.Drawing.Point(4, 22);
            this.tabPageRecording.Name = "tabPageRecording";
            this.tabPageRecording.Size = new System.Drawing.Size(672, 616);
            this.tabPageRecording.Text = "Recording";
            this.tabPageRecording.Controls.Add(this.zedGraphRecording);
            this.tabPageRecording.Controls.Add(this.zedGraphStress);
            // 
            // zedGraphRecording
            // 
            this.zedGraphRecording.Location = new System.Drawing.Point(6, 6);
            this.zedGraphRecording.Name = "zedGraphRecording";
            this.zedGraphRecording.Size = new System.Drawing.Size(660, 300);
            // 
            // zedGraphStress
            // 
            this.zedGraphStress.Location = new System.Drawing.Point(6, 310);
            this.zedGraphStress.Name = "zedGraphStress";
            this.zedGraphStress.Size = new System.Drawing.Size(660, 300);
            // 
            // tabPageServer
            // 
            this.tabPageServer.Location = new System.Drawing.Point(4, 22);
            this.tabPageServer.Name = "tabPageServer";
            this.tabPageServer.Size = new System.Drawing.Size(672, 616);
            this.tabPageServer.Text = "Server";
            this.tabPageServer.Controls.Add(this.buttonCloseSessions);
            this.tabPageServer.Controls.Add(this.buttonSessions);
            this.tabPageServer.Controls.Add(this.buttonLoad);
            this.tabPageServer.Controls.Add(this.dataGridViewSessions);
            this.tabPageServer.Controls.Add(this.listBoxEvents);
            this.tabPageServer.Controls.Add(this.zedGraphSession);
            // 
            // buttonCloseSessions
            // 
            this.buttonCloseSessions.Location = new System.Drawing.Point(6, 6);
            this.buttonCloseSessions.Name = "buttonCloseSessions";
            this.buttonCloseSessions.Size = new System.Drawing.Size(100, 26);
            this.buttonCloseSessions.Text = "Close sessions";
            this.buttonCloseSessions.Click += new System.EventHandler(this.buttonCloseSessions_Click);
            // 
            // buttonSessions
            // 
            this.buttonSessions.Location = new System.Drawing.Point(112, 6);
            this.buttonSessions.Name = "buttonSessions";
            this.buttonSessions.Size = new System.Drawing.Size(90, 26);
            this.buttonSessions.Text = "Sessions";
            this.buttonSessions.Click += new System.EventHandler(this.buttonSessions_Click);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Location = new System.Drawing.Point(208, 6);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(90, 26);
            this.buttonLoad.Text = "Load";
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // dataGridViewSessions
            // 
            this.dataGridViewSessions.Location = new System.Drawing.Point(6, 38);
            this.dataGridViewSessions.Name = "dataGridViewSessions";
            this.dataGridViewSessions.Size = new System.Drawing.Size(660, 200);
            this.dataGridViewSessions.ReadOnly = true;
            this.dataGridViewSessions.AllowUserToAddRows = false;
            this.dataGridViewSessions.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // listBoxEvents
            // 
            this.listBoxEvents.Location = new System.Drawing.Point(6, 244);
            this.listBoxEvents.Name = "listBoxEvents";
            this.listBoxEvents.Size = new System.Drawing.Size(200, 366);
            // 
            // zedGraphSession
            // 
            this.zedGraphSession.Location = new System.Drawing.Point(212, 244);
            this.zedGraphSession.Name = "zedGraphSession";
            this.zedGraphSession.Size = new System.Drawing.Size(454, 366);
            // 
            // timerLog
            // 
            this.timerLog.Enabled = true;
            this.timerLog.Interval = 500;
            this.timerLog.Tick += new System.EventHandler(this.timerLog_Tick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(992, 666);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.checkBoxHR);
            this.Controls.Add(this.textBoxHRNumber);
            this.Controls.Add(this.checkBoxFP);
            this.Controls.Add(this.textBoxFPNumber);
            this.Controls.Add(this.labelNote);
            this.Controls.Add(this.textBoxNote);
            this.Controls.Add(this.labelExperiment);
            this.Controls.Add(this.comboBoxExperiment);
            this.Controls.Add(this.buttonExperiments);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.labelHR);
            this.Controls.Add(this.labelMissed);
            this.Controls.Add(this.labelSteps);
            this.Controls.Add(this.labelCadence);
            this.Controls.Add(this.textBoxEvent);
            this.Controls.Add(this.buttonAddEvent);
            this.Controls.Add(this.labelA);
            this.Controls.Add(this.textBoxA);
            this.Controls.Add(this.labelB);
            this.Controls.Add(this.textBoxB);
            this.Controls.Add(this.buttonSetBaseLine);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.tabControl);
            this.Name = "MainForm";
            this.Text = "ANT heart rate and foot pod";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.CheckBox checkBoxHR;
        private System.Windows.Forms.TextBox textBoxHRNumber;
        private System.Windows.Forms.CheckBox checkBoxFP;
        private System.Windows.Forms.TextBox textBoxFPNumber;
        private System.Windows.Forms.Label labelNote;
        private System.Windows.Forms.TextBox textBoxNote;
        private System.Windows.Forms.Label labelExperiment;
        private System.Windows.Forms.ComboBox comboBoxExperiment;
        private System.Windows.Forms.Button buttonExperiments;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Label labelHR;
        private System.Windows.Forms.Label labelMissed;
        private System.Windows.Forms.Label labelSteps;
        private System.Windows.Forms.Label labelCadence;
        private System.Windows.Forms.TextBox textBoxEvent;
        private System.Windows.Forms.Button buttonAddEvent;
        private System.Windows.Forms.Label labelA;
        private System.Windows.Forms.TextBox textBoxA;
        private System.Windows.Forms.Label labelB;
        private System.Windows.Forms.TextBox textBoxB;
        private System.Windows.Forms.Button buttonSetBaseLine;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageRecording;
        private ZedGraph.ZedGraphControl zedGraphRecording;
        private ZedGraph.ZedGraphControl zedGraphStress;
        private System.Windows.Forms.TabPage tabPageServer;
        private System.Windows.Forms.Button buttonCloseSessions;
        private System.Windows.Forms.Button buttonSessions;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.DataGridView dataGridViewSessions;
        private System.Windows.Forms.ListBox listBoxEvents;
        private ZedGraph.ZedGraphControl zedGraphSession;
        private System.Windows.Forms.Timer timerLog;
    }
}
