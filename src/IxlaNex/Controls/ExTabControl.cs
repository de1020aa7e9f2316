/*
 * A TabControl that forwards identity, customization and tooltip members to a
 * CustomizableControlWrapper. It also listens for its own visibility changes and, once a
 * non-Classic skin is active, sets every current tab page's back colour to
 * ComplexConstants.DefaultBackColor. The InitializedBackColor flag makes this happen only once per
 * control.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using MusicManager;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
	public class ExTabControl : TabControl, ICustomizableControl, IBaseControl
	{
		private CustomizableControlWrapper Wrapper;

		#region IBaseControl vars

		public string pID {
			get {
				return this.Wrapper.pID;
			}

			set {
				this.Wrapper.pID = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public string pUniqueID {
			get {
				return this.Wrapper.pUniqueID;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Form pParentForm {
			get {
				return this.Wrapper.pParentForm;
			}
		}

		public string pClassName {
			get {
				// A fixed display name rather than the type name.
				return "Tab Control";
			}
		}

		public bool pCustomizable {
			get {
				return this.Wrapper.pCustomizable;
			}

			set {
				this.Wrapper.pCustomizable = value;
			}
		}

		public bool pEnableContextMenu {
			set {
				this.Wrapper.pEnableContextMenu = value;
			}
		}

		public string pTooltipID {
			get;
			set;
		}  

		#endregion

        public ExTabControl() {
            this.Wrapper = new CustomizableControlWrapper(this);

            // Subscribed in the constructor so the recolouring check runs on every visibility
            // change from the start.
            this.VisibleChanged += new EventHandler(ExTabControl_VisibleChanged);
        }

        void ExTabControl_VisibleChanged(object sender, EventArgs e) {
            try {
                // Under the Classic skin nothing changes and the flag stays false, so the check
                // repeats on each visibility change until a non-Classic skin is active.
                if (MusicManager.MusicManager.SType != MusicManager.MusicManager.SkinType.Classic) {
                    if (this.InitializedBackColor)
                        return;

                    // Only pages present at this moment are recoloured; pages added afterwards
                    // keep their own colour.
                    foreach (TabPage page in this.TabPages) {
                        page.BackColor = ComplexConstants.DefaultBackColor;
                    }

                    this.InitializedBackColor = true;
                }
            }
            catch (Exception ex) {
                // Errors are logged, not rethrown; if the loop throws, the flag stays false and
                // the next visibility change tries again.
                Logger.LogException("b623176d-3cda-4e84-bf69-faf756ab672b", ex);
            }
        }

        /// <summary>
        /// False until the pages have been recoloured once.
        /// </summary>
        private bool InitializedBackColor;

		#region ICustomizableControl Members

		public void ApplyCustomization() {
			this.Wrapper.ApplyCustomization();
		}

		public void ResetCustomization() {
			this.Wrapper.ResetCustomization();
		}

		public void ShowCustomizationForm() {
			this.Wrapper.ShowCustomizationForm();
		}

		public void SetToolTip(string caption) {
			this.Wrapper.SetToolTip(caption);
		}

		#endregion
    }
}
