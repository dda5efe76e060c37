// Stand-in for the maker's TELTATRO.AppKit (Dialog): the Windows Forms base of every page and dialog,
// with only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A form that hooks its own controls: clicks go to OnControlClicked, combo box selections to
	/// OnSelectedIndexChanged, and OnUpdateUI follows each of them and each text change.
	/// Input controls named m&lt;Key&gt; map to the property bag key &lt;Key&gt;.
	/// </summary>
	public class Dialog : Form
	{
		bool mInitialized;
		int mWithinTextChanged;
		int mSettingControl;
		ExecContext mExecContext;

		public Dialog()
		{
			StartPosition = FormStartPosition.CenterScreen;
		}

		#region Properties

		public string HelpSystemCSHID
		{
			get;
			set;
		}

		public bool PreviewMode
		{
			get { return DesignMode; }
		}

		public WizardDialog WizardDialog
		{
			get;
			internal set;
		}

		public Dialog RootDialog
		{
			get { return WizardDialog != null ? WizardDialog : this; }
		}

		public PropertyBag PropertyBag
		{
			get;
			protected set;
		}

		public PropertyBag AcceptPropertyBag
		{
			get;
			protected set;
		}

		public ExecContext ExecContext
		{
			get
			{
				if (mExecContext == null)
				{
					mExecContext = new ExecContext();
				}
				return mExecContext;
			}
		}

		public Registry Registry
		{
			get { return Registry.TorbeTraSharedLocalMachine; }
		}

		public int WithinTextChanged
		{
			get { return mWithinTextChanged; }
		}

		#endregion

		#region Hooks

		protected virtual void OnDialogInit(EventArgs e)
		{
		}

		protected virtual void OnDialogActivated(EventArgs e)
		{
		}

		protected virtual void OnDialogVisible(EventArgs e)
		{
		}

		protected virtual void OnValidateInput(CancelEventArgs e)
		{
		}

		protected virtual void OnUpdateUI(Control c)
		{
		}

		protected virtual void OnSelectedIndexChanged(Control c)
		{
		}

		protected virtual bool OnControlClicked(Control c)
		{
			Button button = c as Button;
			if (button == null || button.DialogResult != DialogResult.None)
			{
				return false;
			}
			if (c.Name == "mOK")
			{
				CloseDialog(DialogResult.OK);
				return true;
			}
			if (c.Name == "mCancel")
			{
				CloseDialog(DialogResult.Cancel);
				return true;
			}
			return false;
		}

		protected virtual void OnCancelDialog(CancelEventArgs e)
		{
		}

		#endregion

		#region Public Methods

		public DialogResult Run(IWin32Window owner)
		{
			Control control = owner as Control;
			if (control != null)
			{
				owner = control.TopLevelControl ?? control;
			}
			return ShowDialog(owner);
		}

		public void CloseDialog(DialogResult result)
		{
			DialogResult = result;
			if (!Modal)
			{
				Close();
			}
		}

		public void EnableCancelButton(bool enable)
		{
			foreach (Control c in OwnControls(this))
			{
				if (c.Name == "mCancel")
				{
					c.Enabled = enable;
				}
			}
		}

		public void SaveToPropertyBag(PropertyBag bag)
		{
			foreach (Control c in OwnControls(this))
			{
				object value = IsInputControl(c) ? GetControl(c) : null;
				if (value != null)
				{
					bag[c.Name.Substring(1)] = value;
				}
			}
		}

		public void LoadFromPropertyBag(PropertyBag bag)
		{
			foreach (Control c in OwnControls(this))
			{
				object value = IsInputControl(c) ? bag.TryGetProperty(new PropertyPath(c.Name.Substring(1)), null) : null;
				if (value != null)
				{
					SetControl(c, value);
				}
			}
		}

		public void AddList(Control c, object value, string text = null)
		{
			mSettingControl++;
			try
			{
				((ComboBox)c).Items.Add(new DialogItem(value, text ?? Convert.ToString(value)));
			}
			finally
			{
				mSettingControl--;
			}
		}

		public void AddList(Control c, DialogItemList items, bool clear)
		{
			if (clear)
			{
				ClearList(c);
			}
			foreach (DialogItem item in items)
			{
				AddList(c, item.Value, item.Text);
			}
		}

		public void AddList(Control c, IEnumerable<string> values, bool clear)
		{
			if (clear)
			{
				ClearList(c);
			}
			foreach (string value in values)
			{
				AddList(c, value, value);
			}
		}

		public void ClearList(Control c)
		{
			mSettingControl++;
			try
			{
				((ComboBox)c).Items.Clear();
			}
			finally
			{
				mSettingControl--;
			}
		}

		public void SetControl(Control c, object value)
		{
			mSettingControl++;
			try
			{
				if (c is CheckBox)
				{
					((CheckBox)c).Checked = value != null && (bool)value;
				}
				else if (c is RadioButton)
				{
					((RadioButton)c).Checked = value != null && (bool)value;
				}
				else if (c is ComboBox)
				{
					SetComboBox((ComboBox)c, value);
				}
				else
				{
					c.Text = value == null ? string.Empty : value.ToString();
				}
			}
			finally
			{
				mSettingControl--;
			}
		}

		public object GetControl(Control c)
		{
			if (c is CheckBox)
			{
				return ((CheckBox)c).Checked;
			}
			if (c is RadioButton)
			{
				return ((RadioButton)c).Checked;
			}
			ComboBox comboBox = c as ComboBox;
			if (comboBox != null)
			{
				DialogItem item = comboBox.SelectedItem as DialogItem;
				if (comboBox.DropDownStyle == ComboBoxStyle.DropDownList || (item != null && item.Text == comboBox.Text))
				{
					return item == null ? null : item.Value;
				}
			}
			return c.Text;
		}

		public string GetControlString(Control c)
		{
			return Convert.ToString(GetControl(c)) ?? string.Empty;
		}

		public bool ValidateNonEmpty(Control c, string fieldName)
		{
			if (GetControlString(c).Trim().Length > 0)
			{
				return true;
			}
			UA.ReportException(string.Format("Please enter a value for {0}.", fieldName));
			ShowValidationError(c);
			return false;
		}

		public void ShowValidationError(Control c)
		{
			c.Focus();
			TextBoxBase textBox = c as TextBoxBase;
			if (textBox != null)
			{
				textBox.SelectAll();
			}
		}

		#endregion

		#region Wizard and Form Plumbing

		internal void InitDialog()
		{
			if (mInitialized)
			{
				return;
			}
			mInitialized = true;
			foreach (Control c in OwnControls(this))
			{
				HookControl(c);
			}
			OnDialogInit(EventArgs.Empty);
			if (WizardDialog == null)
			{
				OnUpdateUI(null);
			}
		}

		internal void ActivateDialog()
		{
			OnDialogActivated(EventArgs.Empty);
		}

		internal void ShowDialogVisible()
		{
			OnDialogVisible(EventArgs.Empty);
		}

		internal void UpdateUI(Control c)
		{
			OnUpdateUI(c);
		}

		internal void ValidateInput(CancelEventArgs e)
		{
			OnValidateInput(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InitDialog();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			OnDialogVisible(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			OnDialogActivated(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.Cancel)
			{
				return;
			}
			CancelEventArgs args = new CancelEventArgs();
			if (DialogResult == DialogResult.OK)
			{
				OnValidateInput(args);
			}
			else
			{
				OnCancelDialog(args);
			}
			e.Cancel = args.Cancel;
		}

		void SetComboBox(ComboBox comboBox, object value)
		{
			for (int i = 0; i < comboBox.Items.Count; i++)
			{
				DialogItem item = comboBox.Items[i] as DialogItem;
				if (item != null && Equals(item.Value, value))
				{
					comboBox.SelectedIndex = i;
					return;
				}
			}
			comboBox.SelectedIndex = -1;
			if (comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
			{
				comboBox.Text = value == null ? string.Empty : value.ToString();
			}
		}

		void HookControl(Control c)
		{
			if (c is ButtonBase)
			{
				c.Click += delegate
				{
					if (mSettingControl == 0)
					{
						OnControlClicked(c);
						OnUpdateUI(c);
					}
				};
			}
			if (c is ComboBox)
			{
				((ComboBox)c).SelectedIndexChanged += delegate
				{
					if (mSettingControl == 0)
					{
						OnSelectedIndexChanged(c);
						OnUpdateUI(c);
					}
				};
			}
			if (c is TextBoxBase || c is ComboBox)
			{
				c.TextChanged += delegate
				{
					if (mSettingControl == 0)
					{
						mWithinTextChanged++;
						try
						{
							OnUpdateUI(c);
						}
						finally
						{
							mWithinTextChanged--;
						}
					}
				};
			}
		}

		static bool IsInputControl(Control c)
		{
			bool isInput = c is TextBoxBase || c is ComboBox || c is CheckBox || c is RadioButton;
			return isInput && c.Name.Length > 1 && c.Name[0] == 'm';
		}

		/// <summary>
		/// The controls of this dialog, without those of the dialogs it hosts.
		/// </summary>
		static IEnumerable<Control> OwnControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				if (c is Dialog)
				{
					continue;
				}
				yield return c;
				foreach (Control child in OwnControls(c))
				{
					yield return child;
				}
			}
		}

		#endregion
	}
}
