/*
 * A SplitContainer whose splitter position is handled as a saved setting through an
 * ExControlWrapper. pValue reads and writes SplitterDistance, accepting any value whose string
 * form parses as an int. LoadSettings reads the stored value from the wrapper and applies it,
 * logging rather than throwing on failure, while saving, resetting and tooltips are forwarded to
 * the wrapper unchanged. The constructor sets the wrapper's pLoadSettingsOnVisibilityChange flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager.Classes;

namespace IxlaNex.Controls {
	class ExSplitContainer : SplitContainer, IExControl, IBaseControl {
		private ExControlWrapper Wrapper;

		new public bool Enabled {
			get { return base.Enabled; }
			set {
				base.Enabled = value;
				base.Refresh();
			}
		}

		#region IBaseControl vars
		public string pID {
			get {
				return this.Wrapper.pID;
			}
			set {
				this.Wrapper.pID = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string pUniqueID {
			get {
				return this.Wrapper.pUniqueID;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Form pParentForm {
			get {
				return this.Wrapper.pParentForm;
			}
		}
		#endregion

		#region IExControl Members

		/// <summary>
		/// Exposes the splitter position as an untyped value for the settings code.
		/// </summary>
		public object pValue {
			get {
				return this.SplitterDistance;
			}

			// Null and anything whose string form does not parse as an int are ignored silently:
			// "250" moves the splitter to 250, while "25.5" leaves it unchanged.
			set {
				if(value == null)
					return;

				int result;
				if(int.TryParse(value.ToString(), out result)) {
					this.SplitterDistance = result;
				}
			}
		}

		[Bindable(true)]
		[Localizable(false)]
		[TypeConverter(typeof(System.ComponentModel.StringConverter))]
		public object pDefaultValue {
			get {
				return this.Wrapper.pDefaultValue;
			}

			set {
				this.Wrapper.pDefaultValue = value;
			}
		}

		public bool pSaveSettings {
			get {
				return this.Wrapper.pSaveSettings;
			}

			set {
				this.Wrapper.pSaveSettings = value;
			}
		}

		public bool pCanResetSettings {
			get {
				return this.Wrapper.pCanResetSettings;
			}

			set {
				this.Wrapper.pCanResetSettings = value;
			}
		}

		public string pTooltipID {
			get;
			set;
		} 

		#endregion

		public ExSplitContainer() {
			this.Wrapper = new ExControlWrapper(this);
			this.Wrapper.pLoadSettingsOnVisibilityChange = true;
		}

		#region IExControl Members

		/// <summary>
		/// Convert.ToInt32 accepts a number or a numeric string, so a stored "300" sets the
		/// distance to 300; conversion or assignment errors are logged under a fixed identifier and
		/// the splitter keeps its position.
		/// </summary>
		public void LoadSettings() {
			try {
				object value = this.Wrapper.GetSettings();

				if(value == null)
					return;

				this.SplitterDistance = Convert.ToInt32(value);
			}
			catch(Exception e) {
				MusicManager.Logger.LogException("23a390a3-b967-4f1e-9067-09b2dd7e8211", e);
			}
		}

		public void SaveSettings() {
			this.Wrapper.SaveSettings();
		}

		public void ResetSettings() {
			this.Wrapper.ResetSettings();
		}

		public object GetSettings(object defaultValue) {
			return this.Wrapper.GetSettings(defaultValue);
		}

		public void SaveSettings(object value) {
			this.Wrapper.SaveSettings(value);
		}

		public void SetToolTip(string caption) {
			this.Wrapper.SetToolTip(caption);
		}

		#endregion

		/// <summary>
		/// Wrapper.Clone runs first on a fresh container. The border, fixed panel and splitter
		/// distance are then copied, and the event handler list is copied so subscribers also
		/// receive the copy's events.
		/// </summary>
		internal new ExSplitContainer Clone() {
			ExSplitContainer newSplitter = new ExSplitContainer();
			newSplitter = (ExSplitContainer)Wrapper.Clone(newSplitter);
			newSplitter.BorderStyle = this.BorderStyle;
			newSplitter.FixedPanel = this.FixedPanel;
			newSplitter.SplitterDistance = this.SplitterDistance;
			newSplitter.Events.AddHandlers(base.Events);

			return newSplitter;
		}
	}
}
