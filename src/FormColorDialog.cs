/*
 * An RGB color picker form: each channel has a text box, a 0–255 track bar and minus/plus buttons,
 * and all of them feed the Red, Green or Blue property. That property stores the value, writes it
 * back to the other two controls and repaints the plColor preview. While a property writes to its
 * controls it raises _setcolor, so the change handlers those writes trigger return at once instead
 * of calling the property again. Closing checks all three text boxes and keeps the form open on
 * bad input, and callers read Cancel and the color properties after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace dive
{
	public class FormColorDialog : Form
	{
		/// <summary>
		/// Set true only by the Cancel menu item and false again by OK; read through Cancel once
		/// the form has closed.
		/// </summary>
		private bool _cancel;
		/// <summary>
		/// Guard that is true while a color property copies its value into the text box and track
		/// bar, so their TextChanged and ValueChanged handlers ignore that echo.
		/// </summary>
		private bool _setcolor;
		
		private int _red;
		private int _green;
		private int _blue;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miOK;
		private System.Windows.Forms.MenuItem miCancel;
		private System.Windows.Forms.Panel plColor;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txRed;
		private System.Windows.Forms.Label lbRed;
		private System.Windows.Forms.TextBox txBlue;
		private System.Windows.Forms.Label lbBlue;
		private System.Windows.Forms.TextBox txGreen;
		private System.Windows.Forms.Label lbGreen;
		private System.Windows.Forms.TrackBar tbBlue;
		private System.Windows.Forms.TrackBar tbGreen;
		private System.Windows.Forms.TrackBar tbRed;
		private System.Windows.Forms.Button btBlueDown;
		private System.Windows.Forms.Button btGreenDown;
		private System.Windows.Forms.Button btRedUp;
		private System.Windows.Forms.Button btRedDown;
		private System.Windows.Forms.Button btBlueUp;
		private System.Windows.Forms.Button btGreenUp;
		
		/// <summary>
		/// The designer leaves "888" in each text box and attaches TextChanged only after that, so
		/// callers need to set Red, Green and Blue before showing the form or the Closing check
		/// rejects the text.
		/// </summary>
		public FormColorDialog()
		{
			InitializeComponent();
			lbRed.Text = Language.GetString("ColorDialog", "RED");
			lbGreen.Text = Language.GetString("ColorDialog", "GREEN");
			lbBlue.Text = Language.GetString("ColorDialog", "BLUE");
			miOK.Text = Language.GetString("Word", "OK");
			miCancel.Text = Language.GetString("Word", "CANCEL");
			_cancel = false;
		}
		
		public bool Cancel
		{
			get { return _cancel; }
		}
		
		public int Red
		{
			get { return _red; }
			// Order matters: _setcolor goes up before txRed and tbRed are touched and down after,
			// so their handlers skip the update, and the preview is repainted last from all three
			// fields. A value above 255 makes tbRed.Value throw after _red is stored, which leaves
			// _setcolor true for the caller's catch to clear.
			set 
			{ 
				_red = value;
				_setcolor = true;
				txRed.Text = _red.ToString();
				tbRed.Value = _red;
				_setcolor = false;
				plColor.BackColor = Color.FromArgb(_red, _green, _blue);
			}
		}
		public int Green
		{
			get { return _green; }
			set 
			{ 
				_green = value;
				_setcolor = true;
				txGreen.Text = _green.ToString();
				tbGreen.Value = _green;
				_setcolor = false;
				plColor.BackColor = Color.FromArgb(_red, _green, _blue);
			}
		}
		public int Blue
		{
			get { return _blue; }
			set 
			{ 
				_blue = value;
				_setcolor = true;
				txBlue.Text = _blue.ToString();
				tbBlue.Value = _blue;
				_setcolor = false;
				plColor.BackColor = Color.FromArgb(_red, _green, _blue);
			}
		}
		/// <summary>
		/// Up and Down step red by one from the text box, clamped to 0–255, so 255 plus Up stays
		/// 255. Text that does not parse changes nothing, but the key is still marked handled.
		/// </summary>
		private void txRed_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.Up:
					try
					{
						int iRed = int.Parse(txRed.Text);
						iRed++;
						if (iRed > 255)
						{
							iRed = 255;
						}
						Red = iRed;
					}
					catch{}
					
					e.Handled = true;
					break;
				case System.Windows.Forms.Keys.Down:
					try
					{
						int iRed = int.Parse(txRed.Text);
						iRed--;
						if (iRed < 0)
						{
							iRed = 0;
						}
						Red = iRed;
					}
					catch{}
					
					e.Handled = true;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Same stepping and clamping as txRed_KeyDown, for green.
		/// </summary>
		private void txGreen_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.Up:
					try
					{
						int iGreen = int.Parse(txGreen.Text);
						iGreen++;
						if (iGreen > 255)
						{
							iGreen = 255;
						}
						Green = iGreen;
					}
					catch{}
					
					e.Handled = true;
					break;
				case System.Windows.Forms.Keys.Down:
					try
					{
						int iGreen = int.Parse(txGreen.Text);
						iGreen--;
						if (iGreen < 0)
						{
							iGreen = 0;
						}
						Green = iGreen;
					}
					catch{}

					e.Handled = true;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Same stepping and clamping as txRed_KeyDown, for blue.
		/// </summary>
		private void txBlue_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.Up:
					try
					{
						int iBlue = int.Parse(txBlue.Text);
						iBlue++;
						if (iBlue > 255)
						{
							iBlue = 255;
						}
						Blue = iBlue;
					}
					catch{}
					
					e.Handled = true;
					break;
				case System.Windows.Forms.Keys.Down:
					try
					{
						int iBlue = int.Parse(txBlue.Text);
						iBlue--;
						if (iBlue < 0)
						{
							iBlue = 0;
						}
						Blue = iBlue;
					}
					catch{}

					e.Handled = true;
					break;
				default:
					break;
			}
		}
		
		private void miOK_Click(object sender, System.EventArgs e)
		{
			// A Cancel that the Closing check refused earlier no longer holds.
			_cancel = false;
			Close();
		}
		
		private void miCancel_Click(object sender, System.EventArgs e)
		{
			// The Closing checks run for Cancel too, so invalid text keeps the form open here,
			// with _cancel left true.
			_cancel = true;
			Close();
		}
		
		/// <summary>
		/// Text that does not parse yet, such as an empty box, is skipped and leaves the last value
		/// in place.
		/// </summary>
		private void txRed_TextChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}
			
			try
			{
				// If the setter throws partway, for example on 300 when tbRed rejects it, the
				// catch lowers _setcolor so later edits are not all ignored. The text "300" stays
				// for Closing to report.
				Red = int.Parse(txRed.Text);
			}catch{ _setcolor = false; }
		}
		
		/// <summary>
		/// Green counterpart of txRed_TextChanged.
		/// </summary>
		private void txGreen_TextChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}
			
			try
			{
				Green = int.Parse(txGreen.Text);
			}catch{ _setcolor = false; }
		}
		
		/// <summary>
		/// Blue counterpart of txRed_TextChanged.
		/// </summary>
		private void txBlue_TextChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}
			
			try
			{
				Blue = int.Parse(txBlue.Text);
			}catch{ _setcolor = false; }
	
		}
		
		/// <summary>
		/// Checks red, then green, then blue, and stops at the first bad box. Non-integer text gets
		/// INVALID_VALUE and a number outside 0–255 gets OUT_OF_RANGE, each filled with the
		/// channel's localized name. Focusing that box and setting e.Cancel keeps the dialog open
		/// for correction.
		/// </summary>
		private void FormColorDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int iColor;
			try
			{
				iColor = int.Parse(txRed.Text);
				if (iColor > 255 || iColor < 0)
				{
					MessageBox.Show(string.Format(Language.GetString("ColorDialog", "OUT_OF_RANGE"),
												Language.GetString("ColorDialog", "RED")),
												"Frother");
					txRed.Focus();
					e.Cancel = true;
					return;
				}
			}
			catch
			{
				MessageBox.Show(string.Format(Language.GetString("ColorDialog", "INVALID_VALUE"),
											Language.GetString("ColorDialog", "RED")), 
											"Frother");
				txRed.Focus();
				e.Cancel = true;
				return;
			}
			
			try
			{
				iColor = int.Parse(txGreen.Text);
				if (iColor > 255 || iColor < 0)
				{
					MessageBox.Show(string.Format(Language.GetString("ColorDialog", "OUT_OF_RANGE"),
												Language.GetString("ColorDialog", "GREEN")),
												"Frother");
					txGreen.Focus();
					e.Cancel = true;
					return;
				}
			}
			catch
			{
				MessageBox.Show(string.Format(Language.GetString("ColorDialog", "INVALID_VALUE"),
											Language.GetString("ColorDialog", "GREEN")), 
											"Frother");
				txGreen.Focus();
				e.Cancel = true;
				return;
			}
			
			try
			{
				iColor = int.Parse(txBlue.Text);
				if (iColor > 255 || iColor < 0)
				{
					MessageBox.Show(string.Format(Language.GetString("ColorDialog", "OUT_OF_RANGE"),
												Language.GetString("ColorDialog", "BLUE")),
												"Frother");
					txBlue.Focus();
					e.Cancel = true;
					return;
				}
			}
			catch
			{
				MessageBox.Show(string.Format(Language.GetString("ColorDialog", "INVALID_VALUE"),
											Language.GetString("ColorDialog", "BLUE")), 
											"Frother");
				txBlue.Focus();
				e.Cancel = true;
				return;
			}
		
		}
		
		/// <summary>
		/// Fires both for user drags and for writes from the Red setter, and the guard skips the
		/// second kind. The track bar's 0–255 range keeps every value passed on valid.
		/// </summary>
		private void tbRed_ValueChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}

			Red  = tbRed.Value;
		}
		
		private void tbGreen_ValueChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}

			Green = tbGreen.Value;
		}
		
		private void tbBlue_ValueChanged(object sender, System.EventArgs e)
		{
			if (_setcolor == true)
			{
				return;
			}

			Blue = tbBlue.Value;
		}
		
		/// <summary>
		/// Parse the box, subtract one and clamp at 0, so "0" stays 0; non-numeric text does
		/// nothing.
		/// </summary>
		private void btRedDown_Click(object sender, System.EventArgs e)
		{
			int iRed = 0;
			try
			{
				iRed = int.Parse(txRed.Text);
				iRed--;
				if (iRed < 0)
				{
					iRed = 0;
				}
				Red = iRed;
			}
			catch{}
		}

		/// <summary>
		/// Parse the box, add one and clamp at 255, so "255" stays 255.
		/// </summary>
		private void btRedUp_Click(object sender, System.EventArgs e)
		{
			int iRed = 0;
			try
			{
				iRed = int.Parse(txRed.Text);
				iRed++;
				if (iRed > 255)
				{
					iRed = 255;
				}
				Red = iRed;
			}
			catch{}
		}

		/// <summary>
		/// Green and blue buttons below repeat the red pair's stepping.
		/// </summary>
		private void btGreenDown_Click(object sender, System.EventArgs e)
		{
			int iGreen = 0;
			try
			{
				iGreen = int.Parse(txGreen.Text);
				iGreen--;
				if (iGreen < 0)
				{
					iGreen = 0;
				}
				Green = iGreen;
			}
			catch{}
		}

		private void btGreenUp_Click(object sender, System.EventArgs e)
		{
			int iGreen = 0;
			try
			{
				iGreen = int.Parse(txGreen.Text);
				iGreen++;
				if (iGreen > 255)
				{
					iGreen = 255;
				}
				Green = iGreen;
			}
			catch{}
		}

		private void btBlueDown_Click(object sender, System.EventArgs e)
		{
			int iBlue = 0;
			try
			{
				iBlue = int.Parse(txBlue.Text);
				iBlue--;
				if (iBlue < 0)
				{
					iBlue = 0;
				}
				Blue = iBlue;
			}
			catch{}
		}

		private void btBlueUp_Click(object sender, System.EventArgs e)
		{
			int iBlue = 0;
			try
			{
				iBlue = int.Parse(txBlue.Text);
				iBlue++;
				if (iBlue > 255)
				{
					iBlue = 255;
				}
				Blue = iBlue;
			}
			catch{}
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The component container is released only on an explicit dispose.
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miOK = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.plColor = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btBlueUp = new System.Windows.Forms.Button();
			this.btGreenUp = new System.Windows.Forms.Button();
			this.btBlueDown = new System.Windows.Forms.Button();
			this.btGreenDown = new System.Windows.Forms.Button();
			this.btRedUp = new System.Windows.Forms.Button();
			this.btRedDown = new System.Windows.Forms.Button();
			this.tbBlue = new System.Windows.Forms.TrackBar();
			this.tbGreen = new System.Windows.Forms.TrackBar();
			this.tbRed = new System.Windows.Forms.TrackBar();
			this.txBlue = new System.Windows.Forms.TextBox();
			this.lbBlue = new System.Windows.Forms.Label();
			this.txGreen = new System.Windows.Forms.TextBox();
			this.lbGreen = new System.Windows.Forms.Label();
			this.txRed = new System.Windows.Forms.TextBox();
			this.lbRed = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miOK);
			this.mainMenu1.MenuItems.Add(this.miCancel);
			// 
			// miOK
			// 
			this.miOK.Text = "OK";
			this.miOK.Click += new System.EventHandler(this.miOK_Click);
			// 
			// miCancel
			// 
			this.miCancel.Text = "Cancel";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// plColor
			// 
			this.plColor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.plColor.BackColor = System.Drawing.Color.Black;
			this.plColor.Location = new System.Drawing.Point(12, 12);
			this.plColor.Name = "plColor";
			this.plColor.Size = new System.Drawing.Size(216, 59);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btBlueUp);
			this.panel1.Controls.Add(this.btGreenUp);
			this.panel1.Controls.Add(this.btBlueDown);
			this.panel1.Controls.Add(this.btGreenDown);
			this.panel1.Controls.Add(this.btRedUp);
			this.panel1.Controls.Add(this.btRedDown);
			this.panel1.Controls.Add(this.tbBlue);
			this.panel1.Controls.Add(this.tbGreen);
			this.panel1.Controls.Add(this.tbRed);
			this.panel1.Controls.Add(this.txBlue);
			this.panel1.Controls.Add(this.lbBlue);
			this.panel1.Controls.Add(this.txGreen);
			this.panel1.Controls.Add(this.lbGreen);
			this.panel1.Controls.Add(this.txRed);
			this.panel1.Controls.Add(this.lbRed);
			this.panel1.Controls.Add(this.plColor);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// btBlueUp
			// 
			this.btBlueUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBlueUp.Location = new System.Drawing.Point(196, 167);
			this.btBlueUp.Name = "btBlueUp";
			this.btBlueUp.Size = new System.Drawing.Size(32, 32);
			this.btBlueUp.TabIndex = 12;
			this.btBlueUp.Text = "+";
			this.btBlueUp.Click += new System.EventHandler(this.btBlueUp_Click);
			// 
			// btGreenUp
			// 
			this.btGreenUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btGreenUp.Location = new System.Drawing.Point(196, 129);
			this.btGreenUp.Name = "btGreenUp";
			this.btGreenUp.Size = new System.Drawing.Size(32, 32);
			this.btGreenUp.TabIndex = 8;
			this.btGreenUp.Text = "+";
			this.btGreenUp.Click += new System.EventHandler(this.btGreenUp_Click);
			// 
			// btBlueDown
			// 
			this.btBlueDown.Location = new System.Drawing.Point(76, 167);
			this.btBlueDown.Name = "btBlueDown";
			this.btBlueDown.Size = new System.Drawing.Size(32, 32);
			this.btBlueDown.TabIndex = 10;
			this.btBlueDown.Text = "-";
			this.btBlueDown.Click += new System.EventHandler(this.btBlueDown_Click);
			// 
			// btGreenDown
			// 
			this.btGreenDown.Location = new System.Drawing.Point(76, 129);
			this.btGreenDown.Name = "btGreenDown";
			this.btGreenDown.Size = new System.Drawing.Size(32, 32);
			this.btGreenDown.TabIndex = 6;
			this.btGreenDown.Text = "-";
			this.btGreenDown.Click += new System.EventHandler(this.btGreenDown_Click);
			// 
			// btRedUp
			// 
			this.btRedUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btRedUp.Location = new System.Drawing.Point(196, 91);
			this.btRedUp.Name = "btRedUp";
			this.btRedUp.Size = new System.Drawing.Size(32, 32);
			this.btRedUp.TabIndex = 4;
			this.btRedUp.Text = "+";
			this.btRedUp.Click += new System.EventHandler(this.btRedUp_Click);
			// 
			// btRedDown
			// 
			this.btRedDown.Location = new System.Drawing.Point(76, 91);
			this.btRedDown.Name = "btRedDown";
			this.btRedDown.Size = new System.Drawing.Size(32, 32);
			this.btRedDown.TabIndex = 2;
			this.btRedDown.Text = "-";
			this.btRedDown.Click += new System.EventHandler(this.btRedDown_Click);
			// 
			// tbBlue
			// 
			this.tbBlue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbBlue.LargeChange = 32;
			this.tbBlue.Location = new System.Drawing.Point(112, 170);
			this.tbBlue.Maximum = 255;
			this.tbBlue.Name = "tbBlue";
			this.tbBlue.Size = new System.Drawing.Size(80, 25);
			this.tbBlue.TabIndex = 11;
			this.tbBlue.ValueChanged += new System.EventHandler(this.tbBlue_ValueChanged);
			// 
			// tbGreen
			// 
			this.tbGreen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbGreen.LargeChange = 32;
			this.tbGreen.Location = new System.Drawing.Point(112, 132);
			this.tbGreen.Maximum = 255;
			this.tbGreen.Name = "tbGreen";
			this.tbGreen.Size = new System.Drawing.Size(80, 25);
			this.tbGreen.TabIndex = 7;
			this.tbGreen.ValueChanged += new System.EventHandler(this.tbGreen_ValueChanged);
			// 
			// tbRed
			// 
			this.tbRed.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbRed.LargeChange = 32;
			this.tbRed.Location = new System.Drawing.Point(112, 94);
			this.tbRed.Maximum = 255;
			this.tbRed.Name = "tbRed";
			this.tbRed.Size = new System.Drawing.Size(80, 25);
			this.tbRed.TabIndex = 3;
			this.tbRed.ValueChanged += new System.EventHandler(this.tbRed_ValueChanged);
			// 
			// txBlue
			// 
			this.txBlue.Location = new System.Drawing.Point(37, 174);
			this.txBlue.Name = "txBlue";
			this.txBlue.Size = new System.Drawing.Size(33, 21);
			this.txBlue.TabIndex = 9;
			this.txBlue.Text = "888";
			this.txBlue.TextChanged += new System.EventHandler(this.txBlue_TextChanged);
			this.txBlue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txBlue_KeyDown);
			// 
			// lbBlue
			// 
			this.lbBlue.Location = new System.Drawing.Point(3, 178);
			this.lbBlue.Name = "lbBlue";
			this.lbBlue.Size = new System.Drawing.Size(37, 17);
			this.lbBlue.Text = "青";
			this.lbBlue.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// txGreen
			// 
			this.txGreen.Location = new System.Drawing.Point(37, 136);
			this.txGreen.Name = "txGreen";
			this.txGreen.Size = new System.Drawing.Size(33, 21);
			this.txGreen.TabIndex = 5;
			this.txGreen.Text = "888";
			this.txGreen.TextChanged += new System.EventHandler(this.txGreen_TextChanged);
			this.txGreen.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txGreen_KeyDown);
			// 
			// lbGreen
			// 
			this.lbGreen.Location = new System.Drawing.Point(3, 140);
			this.lbGreen.Name = "lbGreen";
			this.lbGreen.Size = new System.Drawing.Size(37, 21);
			this.lbGreen.Text = "緑";
			this.lbGreen.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// txRed
			// 
			this.txRed.Location = new System.Drawing.Point(37, 98);
			this.txRed.Name = "txRed";
			this.txRed.Size = new System.Drawing.Size(33, 21);
			this.txRed.TabIndex = 1;
			this.txRed.Text = "888";
			this.txRed.TextChanged += new System.EventHandler(this.txRed_TextChanged);
			this.txRed.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txRed_KeyDown);
			// 
			// lbRed
			// 
			this.lbRed.Location = new System.Drawing.Point(3, 102);
			this.lbRed.Name = "lbRed";
			this.lbRed.Size = new System.Drawing.Size(37, 21);
			this.lbRed.Text = "赤";
			this.lbRed.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// FormColorDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "FormColorDialog";
			this.Text = "Color";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormColorDialog_Closing);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
