namespace InspireClientPlugin
{
partial class InspireClientDock
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.BottomStatusStrip = new DarkUI.Controls.DarkStatusStrip();
            this.LBL_StatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.BTN_StartInspireClient = new DarkUI.Controls.DarkButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.BTN_Corridor = new DarkUI.Controls.DarkButton();
            this.LBL_HomeLon = new DarkUI.Controls.DarkLabel();
            this.LBL_HomeLat = new DarkUI.Controls.DarkLabel();
            this.darkLabel1 = new DarkUI.Controls.DarkLabel();
            this.LBL_UavName = new DarkUI.Controls.DarkLabel();
            this.CHB_AutoConfirm = new DarkUI.Controls.DarkCheckBox();
            this.BTN_SetHome = new DarkUI.Controls.DarkButton();
            this.darkLabel2 = new DarkUI.Controls.DarkLabel();
            this.darkLabel4 = new DarkUI.Controls.DarkLabel();
            this.CHB_ZoomByFov = new DarkUI.Controls.DarkCheckBox();
            this.BTN_ReplanMission = new DarkUI.Controls.DarkButton();
            this.darkLabel5 = new DarkUI.Controls.DarkLabel();
            this.darkLabel6 = new DarkUI.Controls.DarkLabel();
            this.LBL_PPMinAlt = new DarkUI.Controls.DarkLabel();
            this.LBL_PPMaxAlt = new DarkUI.Controls.DarkLabel();
            this.BTN_SetPPMinAlt = new DarkUI.Controls.DarkButton();
            this.BTN_SetPPMaxAlt = new DarkUI.Controls.DarkButton();
            this.TB_Messages = new DarkUI.Controls.DarkTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.darkLabel3 = new DarkUI.Controls.DarkLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.CM_UavId = new DarkUI.Controls.DarkContextMenu();
            this.TaskTray = new System.Windows.Forms.Panel();
            this.CorridorMenu = new DarkUI.Controls.DarkContextMenu();
            this.BottomStatusStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // BottomStatusStrip
            // 
            this.BottomStatusStrip.AutoSize = false;
            this.BottomStatusStrip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.BottomStatusStrip.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.BottomStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LBL_StatusText});
            this.BottomStatusStrip.Location = new System.Drawing.Point(0, 539);
            this.BottomStatusStrip.Name = "BottomStatusStrip";
            this.BottomStatusStrip.Padding = new System.Windows.Forms.Padding(0, 5, 0, 3);
            this.BottomStatusStrip.Size = new System.Drawing.Size(261, 29);
            this.BottomStatusStrip.SizingGrip = false;
            this.BottomStatusStrip.TabIndex = 0;
            this.BottomStatusStrip.Text = "darkStatusStrip1";
            // 
            // LBL_StatusText
            // 
            this.LBL_StatusText.Name = "LBL_StatusText";
            this.LBL_StatusText.Size = new System.Drawing.Size(48, 16);
            this.LBL_StatusText.Text = "Inactive";
            // 
            // BTN_StartInspireClient
            // 
            this.BTN_StartInspireClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_StartInspireClient.Location = new System.Drawing.Point(170, 4);
            this.BTN_StartInspireClient.Name = "BTN_StartInspireClient";
            this.BTN_StartInspireClient.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_StartInspireClient.Size = new System.Drawing.Size(87, 19);
            this.BTN_StartInspireClient.TabIndex = 1;
            this.BTN_StartInspireClient.Text = "Start client";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.30675F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 49.69325F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 92F));
            this.tableLayoutPanel1.Controls.Add(this.BTN_Corridor, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.LBL_HomeLon, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.LBL_HomeLat, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.BTN_StartInspireClient, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.LBL_UavName, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.CHB_AutoConfirm, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.BTN_SetHome, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel4, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.CHB_ZoomByFov, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.BTN_ReplanMission, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel5, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel6, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.LBL_PPMinAlt, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.LBL_PPMaxAlt, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.BTN_SetPPMinAlt, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.BTN_SetPPMaxAlt, 2, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(261, 155);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // BTN_Corridor
            // 
            this.BTN_Corridor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_Corridor.Location = new System.Drawing.Point(88, 79);
            this.BTN_Corridor.Name = "BTN_Corridor";
            this.BTN_Corridor.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Corridor.Size = new System.Drawing.Size(76, 19);
            this.BTN_Corridor.TabIndex = 18;
            this.BTN_Corridor.Text = "Set corridor";
            // 
            // LBL_HomeLon
            // 
            this.LBL_HomeLon.AutoEllipsis = true;
            this.LBL_HomeLon.AutoSize = true;
            this.LBL_HomeLon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_HomeLon.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_HomeLon.Location = new System.Drawing.Point(88, 54);
            this.LBL_HomeLon.Margin = new System.Windows.Forms.Padding(3);
            this.LBL_HomeLon.Name = "LBL_HomeLon";
            this.LBL_HomeLon.Size = new System.Drawing.Size(76, 19);
            this.LBL_HomeLon.TabIndex = 15;
            this.LBL_HomeLon.Text = "0.00";
            this.LBL_HomeLon.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_HomeLat
            // 
            this.LBL_HomeLat.AutoEllipsis = true;
            this.LBL_HomeLat.AutoSize = true;
            this.LBL_HomeLat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_HomeLat.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_HomeLat.Location = new System.Drawing.Point(88, 29);
            this.LBL_HomeLat.Margin = new System.Windows.Forms.Padding(3);
            this.LBL_HomeLat.Name = "LBL_HomeLat";
            this.LBL_HomeLat.Size = new System.Drawing.Size(76, 19);
            this.LBL_HomeLat.TabIndex = 14;
            this.LBL_HomeLat.Text = "0.00";
            this.LBL_HomeLat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // darkLabel1
            // 
            this.darkLabel1.AutoSize = true;
            this.darkLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel1.Location = new System.Drawing.Point(4, 4);
            this.darkLabel1.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel1.Name = "darkLabel1";
            this.darkLabel1.Size = new System.Drawing.Size(78, 19);
            this.darkLabel1.TabIndex = 6;
            this.darkLabel1.Text = "UAV ID:";
            this.darkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_UavName
            // 
            this.LBL_UavName.AutoSize = true;
            this.LBL_UavName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_UavName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_UavName.Location = new System.Drawing.Point(88, 1);
            this.LBL_UavName.Name = "LBL_UavName";
            this.LBL_UavName.Size = new System.Drawing.Size(76, 25);
            this.LBL_UavName.TabIndex = 9;
            this.LBL_UavName.Text = "IRON MAN";
            this.LBL_UavName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CHB_AutoConfirm
            // 
            this.CHB_AutoConfirm.AutoSize = true;
            this.CHB_AutoConfirm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CHB_AutoConfirm.Location = new System.Drawing.Point(170, 54);
            this.CHB_AutoConfirm.Name = "CHB_AutoConfirm";
            this.CHB_AutoConfirm.Size = new System.Drawing.Size(87, 19);
            this.CHB_AutoConfirm.TabIndex = 10;
            this.CHB_AutoConfirm.Text = "AutoConfirm";
            // 
            // BTN_SetHome
            // 
            this.BTN_SetHome.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_SetHome.Location = new System.Drawing.Point(170, 29);
            this.BTN_SetHome.Name = "BTN_SetHome";
            this.BTN_SetHome.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_SetHome.Size = new System.Drawing.Size(87, 19);
            this.BTN_SetHome.TabIndex = 11;
            this.BTN_SetHome.Text = "Set Home";
            // 
            // darkLabel2
            // 
            this.darkLabel2.AutoEllipsis = true;
            this.darkLabel2.AutoSize = true;
            this.darkLabel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel2.Location = new System.Drawing.Point(4, 29);
            this.darkLabel2.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel2.Name = "darkLabel2";
            this.darkLabel2.Size = new System.Drawing.Size(78, 19);
            this.darkLabel2.TabIndex = 12;
            this.darkLabel2.Text = "Home Lat:";
            this.darkLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // darkLabel4
            // 
            this.darkLabel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel4.Location = new System.Drawing.Point(4, 54);
            this.darkLabel4.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel4.Name = "darkLabel4";
            this.darkLabel4.Size = new System.Drawing.Size(78, 19);
            this.darkLabel4.TabIndex = 13;
            this.darkLabel4.Text = "Home Lon:";
            this.darkLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CHB_ZoomByFov
            // 
            this.CHB_ZoomByFov.AutoSize = true;
            this.CHB_ZoomByFov.Location = new System.Drawing.Point(170, 79);
            this.CHB_ZoomByFov.Name = "CHB_ZoomByFov";
            this.CHB_ZoomByFov.Size = new System.Drawing.Size(87, 17);
            this.CHB_ZoomByFov.TabIndex = 16;
            this.CHB_ZoomByFov.Text = "Zoom by FOV";
            // 
            // BTN_ReplanMission
            // 
            this.BTN_ReplanMission.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_ReplanMission.Location = new System.Drawing.Point(4, 79);
            this.BTN_ReplanMission.Name = "BTN_ReplanMission";
            this.BTN_ReplanMission.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_ReplanMission.Size = new System.Drawing.Size(78, 19);
            this.BTN_ReplanMission.TabIndex = 17;
            this.BTN_ReplanMission.Text = "Replan";
            // 
            // darkLabel5
            // 
            this.darkLabel5.AutoSize = true;
            this.darkLabel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel5.Location = new System.Drawing.Point(4, 104);
            this.darkLabel5.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel5.Name = "darkLabel5";
            this.darkLabel5.Size = new System.Drawing.Size(78, 19);
            this.darkLabel5.TabIndex = 19;
            this.darkLabel5.Text = "PP Min Alt(m):";
            this.darkLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // darkLabel6
            // 
            this.darkLabel6.AutoSize = true;
            this.darkLabel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel6.Location = new System.Drawing.Point(4, 129);
            this.darkLabel6.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel6.Name = "darkLabel6";
            this.darkLabel6.Size = new System.Drawing.Size(78, 22);
            this.darkLabel6.TabIndex = 20;
            this.darkLabel6.Text = "PP Max Alt(m):";
            this.darkLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_PPMinAlt
            // 
            this.LBL_PPMinAlt.AutoSize = true;
            this.LBL_PPMinAlt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PPMinAlt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,((byte)(0)));
            this.LBL_PPMinAlt.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_PPMinAlt.Location = new System.Drawing.Point(88, 104);
            this.LBL_PPMinAlt.Margin = new System.Windows.Forms.Padding(3);
            this.LBL_PPMinAlt.Name = "LBL_PPMinAlt";
            this.LBL_PPMinAlt.Size = new System.Drawing.Size(76, 19);
            this.LBL_PPMinAlt.TabIndex = 21;
            this.LBL_PPMinAlt.Text = "0.00";
            this.LBL_PPMinAlt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_PPMaxAlt
            // 
            this.LBL_PPMaxAlt.AutoSize = true;
            this.LBL_PPMaxAlt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PPMaxAlt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,((byte)(0)));
            this.LBL_PPMaxAlt.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_PPMaxAlt.Location = new System.Drawing.Point(88, 129);
            this.LBL_PPMaxAlt.Margin = new System.Windows.Forms.Padding(3);
            this.LBL_PPMaxAlt.Name = "LBL_PPMaxAlt";
            this.LBL_PPMaxAlt.Size = new System.Drawing.Size(76, 22);
            this.LBL_PPMaxAlt.TabIndex = 22;
            this.LBL_PPMaxAlt.Text = "0.00";
            this.LBL_PPMaxAlt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BTN_SetPPMinAlt
            // 
            this.BTN_SetPPMinAlt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_SetPPMinAlt.Location = new System.Drawing.Point(170, 104);
            this.BTN_SetPPMinAlt.Name = "BTN_SetPPMinAlt";
            this.BTN_SetPPMinAlt.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_SetPPMinAlt.Size = new System.Drawing.Size(87, 19);
            this.BTN_SetPPMinAlt.TabIndex = 23;
            this.BTN_SetPPMinAlt.Text = "Set altitude";
            // 
            // BTN_SetPPMaxAlt
            // 
            this.BTN_SetPPMaxAlt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_SetPPMaxAlt.Location = new System.Drawing.Point(170, 129);
            this.BTN_SetPPMaxAlt.Name = "BTN_SetPPMaxAlt";
            this.BTN_SetPPMaxAlt.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_SetPPMaxAlt.Size = new System.Drawing.Size(87, 22);
            this.BTN_SetPPMaxAlt.TabIndex = 24;
            this.BTN_SetPPMaxAlt.Text = "Set altitude";
            // 
            // TB_Messages
            // 
            this.TB_Messages.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_Messages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_Messages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TB_Messages.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_Messages.Location = new System.Drawing.Point(5, 5);
            this.TB_Messages.Multiline = true;
            this.TB_Messages.Name = "TB_Messages";
            this.TB_Messages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TB_Messages.Size = new System.Drawing.Size(251, 278);
            this.TB_Messages.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.darkLabel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 180);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.panel1.Size = new System.Drawing.Size(261, 31);
            this.panel1.TabIndex = 5;
            // 
            // darkLabel3
            // 
            this.darkLabel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel3.Location = new System.Drawing.Point(0, 0);
            this.darkLabel3.Name = "darkLabel3";
            this.darkLabel3.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.darkLabel3.Size = new System.Drawing.Size(261, 28);
            this.darkLabel3.TabIndex = 7;
            this.darkLabel3.Text = "Inspire commands:";
            this.darkLabel3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.TB_Messages);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 251);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(261, 288);
            this.panel2.TabIndex = 6;
            // 
            // CM_UavId
            // 
            this.CM_UavId.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.CM_UavId.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.CM_UavId.Name = "CM_UavId";
            this.CM_UavId.Size = new System.Drawing.Size(61, 4);
            // 
            // TaskTray
            // 
            this.TaskTray.Dock = System.Windows.Forms.DockStyle.Top;
            this.TaskTray.Location = new System.Drawing.Point(0, 211);
            this.TaskTray.Name = "TaskTray";
            this.TaskTray.Padding = new System.Windows.Forms.Padding(5);
            this.TaskTray.Size = new System.Drawing.Size(261, 40);
            this.TaskTray.TabIndex = 9;
            // 
            // CorridorMenu
            // 
            this.CorridorMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.CorridorMenu.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.CorridorMenu.Name = "CorridorMenu";
            this.CorridorMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // InspireClientDock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.TaskTray);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.BottomStatusStrip);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Right;
            this.DockText = "Inspire Client";
            this.Name = "InspireClientDock";
            this.SerializationKey = "InspireClientDock";
            this.Size = new System.Drawing.Size(261, 568);
            this.BottomStatusStrip.ResumeLayout(false);
            this.BottomStatusStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

    }

    #endregion

    private DarkUI.Controls.DarkStatusStrip BottomStatusStrip;
    private DarkUI.Controls.DarkButton BTN_StartInspireClient;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.ToolStripStatusLabel LBL_StatusText;
    private DarkUI.Controls.DarkTextBox TB_Messages;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    private DarkUI.Controls.DarkContextMenu CM_UavId;
    private DarkUI.Controls.DarkLabel darkLabel3;
    private System.Windows.Forms.Panel TaskTray;
    private DarkUI.Controls.DarkLabel darkLabel1;
    private DarkUI.Controls.DarkLabel LBL_UavName;
    private DarkUI.Controls.DarkCheckBox CHB_AutoConfirm;
    private DarkUI.Controls.DarkButton BTN_SetHome;
    private DarkUI.Controls.DarkLabel LBL_HomeLon;
    private DarkUI.Controls.DarkLabel LBL_HomeLat;
    private DarkUI.Controls.DarkLabel darkLabel2;
    private DarkUI.Controls.DarkLabel darkLabel4;
    private DarkUI.Controls.DarkCheckBox CHB_ZoomByFov;
    private DarkUI.Controls.DarkButton BTN_ReplanMission;
    private DarkUI.Controls.DarkContextMenu CorridorMenu;
    private DarkUI.Controls.DarkButton BTN_Corridor;
    private DarkUI.Controls.DarkLabel darkLabel5;
    private DarkUI.Controls.DarkLabel darkLabel6;
    private DarkUI.Controls.DarkLabel LBL_PPMinAlt;
    private DarkUI.Controls.DarkLabel LBL_PPMaxAlt;
    private DarkUI.Controls.DarkButton BTN_SetPPMinAlt;
    private DarkUI.Controls.DarkButton BTN_SetPPMaxAlt;
}
}
