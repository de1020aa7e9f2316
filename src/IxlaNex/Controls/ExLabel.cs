/*
 * A WinForms Label that hands its identifier, parent-form lookup, customization and tooltip work
 * to a CustomizableControlWrapper created in the constructor, so every forwarding member depends
 * on that construction having run. Enabled and Text hide the base properties to force an immediate
 * repaint after each change. Clone builds a new label from the wrapper's state plus a few label
 * settings and the event handlers.
 */
namespace IxlaNex.Controls {
    using System.Windows.Forms;
    using System.ComponentModel;
    using MusicManager.Classes;

    public class ExLabel :
        Label, ICustomizableControl, IBaseControl {
        private CustomizableControlWrapper Wrapper;

        /// <summary>
        /// Hides base Enabled to add an immediate Refresh; the repaint only happens when the
        /// property is reached through an ExLabel reference, not through a Control or Label one.
        /// </summary>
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

        public string pClassName {
            get {
                // A fixed display name rather than the type name.
                return "Label";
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

        /// <summary>
        /// Write-only; the value is passed straight to the wrapper.
        /// </summary>
        public bool pEnableContextMenu {
            set {
                this.Wrapper.pEnableContextMenu = value;
            }
        }

        new public string Text {
            get { return base.Text; }
            set {
                base.Text = value;
                base.Refresh();
            }
        }

        /// <summary>
        /// Stored on the label itself, unlike the other identity members, which live in the
        /// wrapper.
        /// </summary>
        public string pTooltipID {
            get;
            set;
        }
        #endregion


        public ExLabel() {
            // The wrapper is created first because every forwarding member dereferences it.
            this.Wrapper = new CustomizableControlWrapper(this);
            this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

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

		internal ExLabel Clone() {
			// Wrapper.Clone fills in the fresh label and returns it; the label-specific settings
			// are then copied, and AddHandlers copies this label's event handler list so handlers
			// subscribed here also fire on the copy.
			ExLabel newLabel = (ExLabel)Wrapper.Clone(new ExLabel());
			newLabel.TextAlign = this.TextAlign;
			newLabel.FlatStyle = this.FlatStyle;
			newLabel.AutoEllipsis = this.AutoEllipsis;
			newLabel.Events.AddHandlers(base.Events);

			return newLabel;
		}
    }
}
