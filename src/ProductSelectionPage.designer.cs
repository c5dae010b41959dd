namespace CalvaRo
{
    partial class ProductSelectionPage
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
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.stepLabel = new System.Windows.Forms.Label();
			this.reportingExcelOption = new System.Windows.Forms.RadioButton();
			this.reportingWordOption = new System.Windows.Forms.RadioButton();
			this.reportingPowerPointOption = new System.Windows.Forms.RadioButton();
			this.planningOption = new System.Windows.Forms.RadioButton();
			this.infoPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// infoPanel
			// 
			this.infoPanel.Controls.Add(this.tableLayoutPanel1);
			this.infoPanel.Size = new System.Drawing.Size(500, 304);
			this.infoPanel.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.stepLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.reportingExcelOption, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.reportingWordOption, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.reportingPowerPointOption, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.planningOption, 0, 5);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(6);
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(500, 304);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// stepLabel
			// 
			this.stepLabel.AutoSize = true;
			this.stepLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.stepLabel.Location = new System.Drawing.Point(9, 6);
			this.stepLabel.Name = "stepLabel";
			this.stepLabel.Size = new System.Drawing.Size(402, 16);
			this.stepLabel.TabIndex = 3;
			this.stepLabel.Text = "Choose the application with which you\'re having an issue.";
			// 
			// reportingExcelOption
			// 
			this.reportingExcelOption.AutoSize = true;
			this.reportingExcelOption.Checked = true;
			this.reportingExcelOption.Location = new System.Drawing.Point(16, 35);
			this.reportingExcelOption.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
			this.reportingExcelOption.Name = "reportingExcelOption";
			this.reportingExcelOption.Size = new System.Drawing.Size(137, 17);
			this.reportingExcelOption.TabIndex = 3;
			this.reportingExcelOption.TabStop = true;
			this.reportingExcelOption.Text = "OfficeConnect for E&xcel";
			this.reportingExcelOption.UseVisualStyleBackColor = true;
			this.reportingExcelOption.CheckedChanged += new System.EventHandler(this.option_CheckedChanged);
			// 
			// reportingWordOption
			// 
			this.reportingWordOption.AutoSize = true;
			this.reportingWordOption.Location = new System.Drawing.Point(16, 58);
			this.reportingWordOption.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
			this.reportingWordOption.Name = "reportingWordOption";
			this.reportingWordOption.Size = new System.Drawing.Size(137, 17);
			this.reportingWordOption.TabIndex = 4;
			this.reportingWordOption.Text = "OfficeConnect for &Word";
			this.reportingWordOption.UseVisualStyleBackColor = true;
			this.reportingWordOption.CheckedChanged += new System.EventHandler(this.option_CheckedChanged);
			// 
			// reportingPowerPointOption
			// 
			this.reportingPowerPointOption.AutoSize = true;
			this.reportingPowerPointOption.Location = new System.Drawing.Point(16, 81);
			this.reportingPowerPointOption.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
			this.reportingPowerPointOption.Name = "reportingPowerPointOption";
			this.reportingPowerPointOption.Size = new System.Drawing.Size(165, 17);
			this.reportingPowerPointOption.TabIndex = 5;
			this.reportingPowerPointOption.Text = "OfficeConnect for &PowerPoint";
			this.reportingPowerPointOption.UseVisualStyleBackColor = true;
			this.reportingPowerPointOption.CheckedChanged += new System.EventHandler(this.option_CheckedChanged);
			// 
			// planningOption
			// 
			this.planningOption.AutoSize = true;
			this.planningOption.Location = new System.Drawing.Point(16, 104);
			this.planningOption.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
			this.planningOption.Name = "planningOption";
			this.planningOption.Size = new System.Drawing.Size(155, 17);
			this.planningOption.TabIndex = 6;
			this.planningOption.Text = "P&lanning for Excel";
			this.planningOption.UseVisualStyleBackColor = true;
			this.planningOption.CheckedChanged += new System.EventHandler(this.option_CheckedChanged);
			// 
			// ProductSelectionPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Headline = "Choose an Application";
			this.Id = "StartPage";
			this.InfoRTBoxIcon = null;
			this.InfoRTBoxText = "\t\t\t\t\t\t\t\t";
			this.Name = "StartPage";
			this.ShowInfoPanel = true;
			this.Size = new System.Drawing.Size(500, 304);
			this.StepTitle = "Choose Application";
			this.infoPanel.ResumeLayout(false);
			this.infoPanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		#endregion
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.RadioButton reportingExcelOption;
        private System.Windows.Forms.RadioButton reportingWordOption;
        private System.Windows.Forms.RadioButton reportingPowerPointOption;
        private System.Windows.Forms.RadioButton planningOption;
        private System.Windows.Forms.Label stepLabel;
	}
}
