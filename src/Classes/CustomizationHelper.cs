/*
 * Keeps a dictionary keyed by each control's unique ID that pairs the control's original look
 * (text, colours, font, background image) with its customised look, and applies, resets and
 * persists these pairs. Load decrypts and deserializes the database file, then moves each stored
 * image path into the current image folders and loads the images. Save prunes entries that no
 * longer differ from their original, hands unused custom image files to MemManager.AddFile, backs
 * up the old file and writes the encrypted dictionary. ApplyCustomization records a change and
 * pushes it onto the control, while ResetCustomization and ResetAllCustomization copy original
 * data back. A one-slot semaphore keeps Load and Save from overlapping; the other methods use the
 * dictionary without it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Cryptography;
using System.Threading;
using System.IO;
using MusicManager.Extensions.System.IO;
using System.Xml.Serialization;
using IxlaNex.Controls;

namespace MusicManager.Classes
{
    public class CustomizationHelper
    {
        /// <summary>
        /// Colour as four int channels; the short element names become the XML tags. GetColor turns
        /// it back into a Color.
        /// </summary>
        [XmlType("CIPAIR")]
        [XmlRoot("TCIPAIR")]
        public struct ColorImpl
        {
            [XmlElement(ElementName = "AP")]
            public int Alpha;
            [XmlElement(ElementName = "RD")]
            public int Red;
            [XmlElement(ElementName = "GN")]
            public int Green;
            [XmlElement(ElementName = "BL")]
            public int Blue;
        }
        /// <summary>
        /// One complete look of a control. Being a struct, a copy taken out of a local variable
        /// must be assigned back for changes to stick, as ResizeListViewImage does.
        /// </summary>
        [XmlType("CDPAIR")]
        [XmlRoot("TCDPAIR")]
        public struct CustomData
        {
            [XmlElement(ElementName = "TX")]
            public string Text;
            [XmlElement(ElementName = "FC")]
            public ColorImpl ForeColor;
            [XmlElement(ElementName = "BC")]
            public ColorImpl BackColor;
            [XmlElement(ElementName = "II")]
            public ImageImpl ImageImp;
            [XmlElement(ElementName = "FI")]
            public FontImpl FontImp;
        }
        /// <summary>
        /// Holds exactly the Font constructor arguments that GetFont passes on; SetFont fills it
        /// from a live Font.
        /// </summary>
        [XmlRoot("TFIPAIR")]
        [XmlType("FIPAIR")]
        public struct FontImpl
        {
            [XmlElement(ElementName = "FM")]
            public string FamilyName;
            [XmlElement(ElementName = "SZ")]
            public float Size;
            [XmlElement(ElementName = "ST")]
            public FontStyle Style;
            [XmlElement(ElementName = "GU")]
            public GraphicsUnit GraphicsUnit;
            [XmlElement(ElementName = "CS")]
            public byte CharacterSet;
        }
        /// <summary>
        /// Only Path, Size and Layout reach the XML; the three Image fields are rebuilt at run
        /// time, OriginalImage by Load and the two resized images by ResizeListViewImage, one per
        /// vertical scroll bar state.
        /// </summary>
        [XmlType("IIPAIR")]
        [XmlRoot("TIIPAIR")]
        public struct ImageImpl
        {
            [XmlElement(ElementName = "PH")]
            public string Path;
            [XmlIgnore]
            public Image OriginalImage;
            [XmlIgnore]
            public Image ResizedImageWithoutScrollBar;
            [XmlIgnore]
            public Image ResizedImageWithScrollBar;
            [XmlElement(ElementName = "SZ")]
            public Size Size;
            [XmlElement(ElementName = "LY")]
            public ImageLayout Layout;
        }

        #region Variables

        /// <summary>
        /// Set when the helper is created and updated by each ResetAllCustomization; exposed
        /// read-only.
        /// </summary>
        private DateTime LastResetAllTime = DateTime.Now;
        /// <summary>
        /// Write-only through pEncryptionKeyName; Load and Save turn it into the cipher key with
        /// Helper.Get128Bytes, so it must be set before either runs.
        /// </summary>
        private String EncryptionKeyName = String.Empty;
        private String DBPath = String.Empty;
        /// <summary>
        /// Keyed by pUniqueID. Load assigns a new dictionary instance, so a reference obtained
        /// earlier from pCustomizationDB no longer reflects later changes.
        /// </summary>
        private Dictionary<string, CustomizedControl> CustomizationDB = new Dictionary<string, CustomizedControl>();

        /// <summary>
        /// Initial and maximum count of 1 makes it a mutual exclusion between Load and Save.
        /// </summary>
        Semaphore DBAccessSemaphore = new Semaphore(1, 1);

        #endregion Variables

        #region Properties

        internal DateTime pLastResetAllTime { get { return this.LastResetAllTime; } }
        internal String pEncryptionKeyName { set { this.EncryptionKeyName = value; } }
        internal Dictionary<string, CustomizedControl> pCustomizationDB { get { return this.CustomizationDB; } }

        #endregion Properties


        /// <summary>
        /// Fixes the database path and makes sure the custom image folder exists; a failure is only
        /// logged, so the object is created either way.
        /// </summary>
        internal CustomizationHelper()
        {
            try
            {
                this.DBPath = Path.Combine(Paths.AppDataSys, "CDB.MM");

                Helper.EnsureDirectoryExists(Paths.AppDataCustomImages);
            }
            catch (Exception exc) { Logger.LogException("2b810291-c164-4597-af01-d1cc89d5c7a1", exc); }
        }

        /// <summary>
        /// Collects the lower-cased file names of images that entries reference and that exist on
        /// disk, then passes every file in the custom images folder whose lower-cased name is not
        /// among them to MemManager.AddFile. Lower-casing both sides makes the match
        /// case-insensitive.
        /// </summary>
        private void DeleteNotUsedImages()
        {
            try
            {
                List<String> usedImages = new List<string>();
                foreach (string controlKey in this.CustomizationDB.Keys)
                {
                    CustomData custData = this.CustomizationDB[controlKey].CustData;
                    string path = custData.ImageImp.Path.ToLower();
                    if (File.Exists(path))
                        usedImages.Add(Path.GetFileName(path));
                }
                DirectoryInfo di = new DirectoryInfo(Paths.AppDataCustomImages);
                foreach (FileInfo file in di.GetFiles())
                {
                    if (!usedImages.Contains(file.Name.ToLower()))
                    {
                        MusicManager.MemManager.AddFile(file.FullName);
                    }
                }
            }
            catch (Exception exc) { Logger.LogException("ae729917-bc35-4bb7-9e1f-3ec4eb045416", exc); }
            
        }
        /// <summary>
        /// Keys are gathered first and removed in a second loop, because removing from a Dictionary
        /// while enumerating its Keys breaks the enumeration.
        /// </summary>
        private void RemoveNotCustomizedEntries()
        {
            try
            {
                List<string> keys = new List<string>();
                foreach (string controlKey in this.CustomizationDB.Keys)
                {
                    if (!IsCustomized(this.CustomizationDB[controlKey]))
                    {
                        keys.Add(controlKey);
                    } 
                }
                foreach (string key in keys)
                {
                    this.CustomizationDB.Remove(key);
                }
            }
            catch (Exception exc) { Logger.LogException("adf7ea1d-ff93-48ca-9a31-7b38f34f4c06", exc); }
        }
        /// <summary>
        /// An entry counts as customised if text, font, either colour (compared as ARGB integers)
        /// differ, or if any custom image path is set, even one equal to the original. If the
        /// comparison throws, the result is false, so Save drops that entry.
        /// </summary>
        private bool IsCustomized(CustomizedControl ctrl)
        {
            try
            {
                if (ctrl.OrigData.Text != ctrl.CustData.Text)
                    return true;
                if (IsFontCustomized(ctrl))
                    return true;
                if (GetColor(ctrl.OrigData.ForeColor).ToArgb() != GetColor(ctrl.CustData.ForeColor).ToArgb())
                    return true;
                if (GetColor(ctrl.OrigData.BackColor).ToArgb() != GetColor(ctrl.CustData.BackColor).ToArgb())
                    return true;
                if (!String.IsNullOrEmpty(ctrl.CustData.ImageImp.Path))
                    return true;

            }
            catch (Exception exc) { Logger.LogException("3a0a14b4-b1c4-4deb-9372-7cd6acbb81a8", exc); }
            return false;
        }
        /// <summary>
        /// Compares the five font fields one by one; Size is an exact float comparison, so 9 and
        /// 9.0001 count as different.
        /// </summary>
        private bool IsFontCustomized(CustomizedControl ctrl)
        {
            try
            {
                FontImpl origFontImp = ctrl.OrigData.FontImp;
                FontImpl custFontImp = ctrl.CustData.FontImp;

                if (origFontImp.CharacterSet != custFontImp.CharacterSet)
                    return true;
                if (origFontImp.FamilyName != custFontImp.FamilyName)
                    return true;
                if (origFontImp.GraphicsUnit != custFontImp.GraphicsUnit)
                    return true;
                if (origFontImp.Size != custFontImp.Size)
                    return true;
                if (origFontImp.Style != custFontImp.Style)
                    return true;
            }
            catch (Exception exc) { Logger.LogException("2b83d13d-d87c-46d0-b30f-faa9c29bb9ba", exc); }
            return false;
        }
        /// <summary>
        /// Builds an entry whose original and custom halves are equal: the control's current
        /// colours and font, empty text, and the bundled picture stretched. The image and its size
        /// are filled in only when the picture file exists.
        /// </summary>
        private CustomizedControl CreatePlayerDefaultPictureCustomData(Control pnlPlayer)
        {
            string playerBackPicPath = Path.Combine(Paths.ProgramFilesCustomImages, "8a33cf3a-11f8-4124-b864-70e333d50eef.jpg");


            CustomData origData = new CustomData();
            origData.ImageImp = new ImageImpl();

            CustomData custData = new CustomData();
            custData.Text = string.Empty;
            custData.BackColor = new ColorImpl();
            this.SetColor(ref custData.BackColor, pnlPlayer.BackColor);
            custData.ForeColor = new ColorImpl();
            this.SetColor(ref custData.ForeColor, pnlPlayer.ForeColor);
            custData.FontImp = new FontImpl();
            this.SetFont(ref custData, pnlPlayer.Font);

            custData.ImageImp = new ImageImpl();            
            
            custData.ImageImp.Path = playerBackPicPath;
            if (File.Exists(playerBackPicPath))
            {
                custData.ImageImp.OriginalImage = Image.FromFile(playerBackPicPath);
                custData.ImageImp.Size = custData.ImageImp.OriginalImage.Size;
            }

            custData.ImageImp.Layout = ImageLayout.Stretch;
            // Struct assignment copies every field, so both halves hold the same path and the same
            // Image object. IsCustomized then finds no text, font or colour difference, but the
            // non-empty image path keeps the entry through Save's pruning.
            origData = custData;
            return new CustomizedControl(origData, custData);
        }
        /// <summary>
        /// Fits the stored original image to the list view's client area, but only for the Classic
        /// skin, for a known entry and for a non-zero client size. A resized image is cached per
        /// scroll bar state and reused only while its size still equals ClientSize.
        /// </summary>
        private void ResizeListViewImage(ExListView lv)
        {
            try
            {
                String uniqueID = lv.pUniqueID;
                if (!this.CustomizationDB.ContainsKey(uniqueID) || lv.ClientSize.Width == 0 || lv.ClientSize.Height == 0)
                    return;

                if (MusicManager.SType != MusicManager.SkinType.Classic)
                    return;

                string sourcePath = this.CustomizationDB[uniqueID].CustData.ImageImp.Path;
                if (!File.Exists(sourcePath))
                {
                    lv.BackgroundImage = null;
                    return;
                }

                if (lv.ClientSize.Width == 0 || lv.ClientSize.Height == 0)
                    return;

                Image origImage = this.CustomizationDB[uniqueID].CustData.ImageImp.OriginalImage;
                if (origImage == null)
                {
                    lv.BackgroundImage = null;
                    return;
                }
                
                Image resizedImage = null;
                if (lv.pVerticalScrollBarVisible)
                    resizedImage = this.CustomizationDB[uniqueID].CustData.ImageImp.ResizedImageWithScrollBar;
                else
                    resizedImage = this.CustomizationDB[uniqueID].CustData.ImageImp.ResizedImageWithoutScrollBar;

                // Example: the vertical scroll bar is shown and the cached scroll-bar image is
                // 400x300. A 400x300 list view reuses it, while at 500x300 a new image is made
                // below and replaces that slot.
                if (resizedImage != null && lv.ClientSize == resizedImage.Size)
                {
                    lv.BackgroundImage = resizedImage;
                    return;
                }

                lv.BackgroundImage = Helper.ResizeImage(origImage, lv.ClientSize);
                CustomizedControl ctrl = this.CustomizationDB[uniqueID];
                // data is a copy of the struct, so the cache and size updates below only take
                // effect once assigned back to ctrl.CustData.
                CustomData data = ctrl.CustData;
                // One Size field is shared by both cache slots and records the size of the last
                // resize.
                data.ImageImp.Size = lv.ClientSize;
                if (lv.pVerticalScrollBarVisible)
                    data.ImageImp.ResizedImageWithScrollBar = lv.BackgroundImage;
                else
                    data.ImageImp.ResizedImageWithoutScrollBar = lv.BackgroundImage;

                ctrl.CustData = data;
                this.CustomizationDB[uniqueID] = ctrl;
            }
            catch (Exception exc) { Logger.LogException("81a856d9-ea35-4a9a-a041-109b739f5cdc", exc); }
        }

        /// <summary>
        /// Returns true only when the file exists and the whole load succeeds. The acquired flag
        /// makes finally release the semaphore only if WaitOne actually returned.
        /// </summary>
        internal bool Load()
        {
            bool acquired = false;
            try
            {
                this.DBAccessSemaphore.WaitOne();
                acquired = true;

                if (!File.Exists(this.DBPath))
                    return false;



                DictionarySerializer<string, CustomizedControl> ds = new DictionarySerializer<string, CustomizedControl>();
                // The file is decrypted into memory with the key derived from EncryptionKeyName
                // and deserialized, replacing the whole dictionary.
                using (System.IO.MemoryStream sw = Cryption.DecryptFile(this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName)))
                {
                    this.CustomizationDB = ds.Deserialize(sw);
                }

                List<string> controlKeys = new List<string>();
                foreach (string controlKey in this.CustomizationDB.Keys)
                {
                    controlKeys.Add(controlKey);
                }
                foreach (string controlKey in controlKeys)
                {

                    // Only the file name of a stored path is kept. The bundled default player
                    // picture is looked up in the program files image folder and any other name in
                    // the AppData image folder; a stored path ending in pic.png becomes
                    // AppDataCustomImages\pic.png wherever it pointed before.
                    string imagePath = this.CustomizationDB[controlKey].CustData.ImageImp.Path;
                    if (!String.IsNullOrEmpty(imagePath))
                    {
                        string fileName = Path.GetFileName(imagePath);
                        if (fileName.Equals("8a33cf3a-11f8-4124-b864-70e333d50eef.jpg", StringComparison.CurrentCultureIgnoreCase))
                            imagePath = Path.Combine(Paths.ProgramFilesCustomImages, fileName);
                        else
                            imagePath = Path.Combine(Paths.AppDataCustomImages, fileName);

                        // CustomizedControl is a class, so CustData is changed in place through
                        // the dictionary value and needs no write-back.
                        this.CustomizationDB[controlKey].CustData.ImageImp.Path = imagePath;
                        if (File.Exists(this.CustomizationDB[controlKey].CustData.ImageImp.Path))
                        { 
                            // An extension containing "ico" is read through Icon and converted to
                            // a bitmap; anything else goes through Image.FromFile, which keeps the
                            // file open while the image lives.
                            if (Path.GetExtension(this.CustomizationDB[controlKey].CustData.ImageImp.Path).ToLower().Contains("ico"))
                                this.CustomizationDB[controlKey].CustData.ImageImp.OriginalImage = new Icon(this.CustomizationDB[controlKey].CustData.ImageImp.Path).ToBitmap();
                            else
                                this.CustomizationDB[controlKey].CustData.ImageImp.OriginalImage = Image.FromFile(this.CustomizationDB[controlKey].CustData.ImageImp.Path);
                            // Size is taken from the loaded image, not from the stored value.
                            this.CustomizationDB[controlKey].CustData.ImageImp.Size = this.CustomizationDB[controlKey].CustData.ImageImp.OriginalImage.Size;
                        }
                    }
                }
                return true;
            }
            catch (Exception) { }
            finally
            { 
                if (acquired)
                    this.DBAccessSemaphore.Release();
            }
            // Reached when the file is missing or anything throws. The exception is swallowed
            // unlogged, and the dictionary may already have been replaced by a partly processed
            // one.
            return false;
        }

        /// <summary>
        /// Unlike Load, the semaphore is taken before the try block, so finally always has
        /// something to release.
        /// </summary>
        internal void Save()
        {
            string dbBakupPath = String.Empty;
            this.DBAccessSemaphore.WaitOne();
            try
            {
                // Pruning runs before the image cleanup, so images that belonged only to pruned
                // entries count as unused.
                this.RemoveNotCustomizedEntries();
                this.DeleteNotUsedImages();
                DictionarySerializer<string, CustomizedControl> ds = new DictionarySerializer<string, CustomizedControl>();

                // The existing file is copied to a temporary backup and deleted before writing, so
                // a failed write can be rolled back in the catch block.
                if (File.Exists(this.DBPath))
                {
                    FileInfo fiDB = new FileInfo(this.DBPath);
                    dbBakupPath = Helper.GetTempFileName();
                    fiDB.CopyTo(dbBakupPath);
                    Helper.DeleteFile(this.DBPath);
                }
                using (System.IO.MemoryStream sw = new System.IO.MemoryStream())
                {
                    ds.Serialize(this.CustomizationDB, sw);
                    // Serialization leaves the stream at its end; rewinding lets the encryption
                    // read the whole content.
                    sw.Position = 0;
                    Cryption.EncryptFile(sw, this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName));
                }
                FileInfo fi = new FileInfo(this.DBPath);
                fi.Hide(true);
            }
            catch (Exception exc)
            {
                try
                {
                    // No backup path means there was no earlier file, so nothing is restored. The
                    // copy overwrites whatever partial file the failed write left behind.
                    if (dbBakupPath != string.Empty)
                    {
                        FileInfo fiDB = new FileInfo(dbBakupPath);
                        fiDB.CopyTo(this.DBPath, true);
                    }
                }
                catch { }
                Logger.LogException("0039c536-06d6-407c-8346-2f44e691b0ae", exc);
            }
            finally
            {
                this.DBAccessSemaphore.Release();
                Helper.DeleteFile(dbBakupPath);
            }
        }

        /// <summary>
        /// For a new entry the control's current text, colours and font are recorded as the
        /// original before ApplyCustomizationToControl changes them, so this order must hold. For
        /// an existing entry only CustData is replaced, keeping the original captured the first
        /// time. A control that is not an ICustomizableControl fails the cast and is only logged.
        /// </summary>
        internal void ApplyCustomization(Control ctrl, CustomData customData, bool imageChanged)
        {
            try
            {
                String uniqueID = ((ICustomizableControl)ctrl).pUniqueID;
                if (this.CustomizationDB.ContainsKey(uniqueID))
                {
                    CustomizedControl ctrlR = this.CustomizationDB[uniqueID];
                    ctrlR.CustData = customData;
                    this.CustomizationDB[uniqueID] = ctrlR;
                }
                else
                {
                    CustomData origData = new CustomData();
                    origData.Text = ctrl.Text;
                    this.SetColor(ref origData.ForeColor, ctrl.ForeColor);
                    this.SetColor(ref origData.BackColor, ctrl.BackColor);
                    origData.ImageImp.Path = String.Empty;
                    this.SetFont(ref origData, ctrl.Font);
                    CustomizedControl c = new CustomizedControl(origData, customData);
                    this.CustomizationDB.Add(uniqueID, c);
                }
                this.ApplyCustomizationToControl(ctrl, customData, imageChanged);

            }
            catch (Exception exc) { Logger.LogException("d14a1222-1094-436b-96c0-223e1cff76ca", exc); }
        }
        /// <summary>
        /// Calls ResetCustomization on the parent and on each control from Helper.GetControls that
        /// implements ICustomizableControl. Afterwards every dictionary entry, including those of
        /// controls not passed in, gets its CustData set back to OrigData.
        /// </summary>
        internal void ResetAllCustomization(Control parentControl)
        {
            try
            {
                this.LastResetAllTime = DateTime.Now;

                List<ICustomizableControl> controls = new List<ICustomizableControl>();
                if (parentControl is ICustomizableControl)
                    controls.Add((ICustomizableControl)parentControl);
                foreach (Control ctrl in Helper.GetControls(parentControl))
                {
                    if (ctrl is ICustomizableControl)
                        controls.Add((ICustomizableControl)ctrl);
                }
                for (int i = 0; i < controls.Count; i++)
                {
                    controls[i].ResetCustomization();
                }
                
                {
                    // Keys are snapshotted so entries can be reassigned through the indexer
                    // without changing the dictionary while it is being enumerated.
                    List<string> keys = new List<string>();
                    foreach (string controlKey in this.CustomizationDB.Keys)
                    {
                        keys.Add(controlKey);
                    };
                    foreach (string key in keys)
                    {
                        CustomizedControl ctrl = this.CustomizationDB[key];
                        ctrl.CustData = ctrl.OrigData;
                        this.CustomizationDB[key] = ctrl;
                    }
                }
                
            }
            catch (Exception exc) { Logger.LogException("dbd337db-9f82-4dac-b937-ad1f50ee5c59", exc); }
        }
        /// <summary>
        /// Does nothing for a control without an entry.
        /// </summary>
        internal void ResetCustomization(Control ctrl)
        {
            try
            {
                String uniqueID = ((ICustomizableControl)ctrl).pUniqueID;
                if (!this.CustomizationDB.ContainsKey(uniqueID))
                    return;

                // The control with this pID is reset to a fresh bundled-default-picture entry
                // instead of its recorded original; its text, colours and font are left unchanged.
                if (((ICustomizableControl)ctrl).pID == "3cc80cdf-349a-4e38-b949-7cd790d5b35f")
                {
                    CustomizedControl newCtrl = this.CreatePlayerDefaultPictureCustomData(ctrl);
                    this.CustomizationDB[uniqueID] = newCtrl;
                    ctrl.BackgroundImage = newCtrl.CustData.ImageImp.OriginalImage;
                    ctrl.BackgroundImageLayout = newCtrl.CustData.ImageImp.Layout;
                }
                else
                {
                    // Text, colours and font come from the recorded original, the background image
                    // is cleared, and the original is copied into CustData.
                    ctrl.Text = this.CustomizationDB[uniqueID].OrigData.Text;
                    ctrl.ForeColor = this.GetColor(this.CustomizationDB[uniqueID].OrigData.ForeColor);
                    ctrl.BackColor = this.GetColor(this.CustomizationDB[uniqueID].OrigData.BackColor);
                    ctrl.Font = this.GetFont(this.CustomizationDB[uniqueID].OrigData);

                    ctrl.BackgroundImage = null;
                    CustomizedControl c = this.CustomizationDB[uniqueID];
                    c.CustData = c.OrigData;
                    this.CustomizationDB[uniqueID] = c;
                }
            }
            catch (Exception exc) { Logger.LogException("3e69a843-d504-45b6-88d5-bdcc45d3c2ff", exc); }
        }
        /// <summary>
        /// Skips controls that are not customisable. Text, colours and font are always applied; the
        /// background image is replaced only when imageChanged is true.
        /// </summary>
        internal void ApplyCustomizationToControl(Control ctrl, CustomData customData, bool imageChanged)
        {
            try
            {
                if (!(ctrl is ICustomizableControl) || !((ICustomizableControl)ctrl).pCustomizable)
                    return;

                String uniqueID = ((ICustomizableControl)ctrl).pUniqueID;


                ctrl.Text = customData.Text;
                ctrl.ForeColor = this.GetColor(customData.ForeColor);
                ctrl.BackColor = this.GetColor(customData.BackColor);
                // The exact type is compared, so subclasses of ExButton are skipped. A back colour
                // equal to the default brings back the visual style background.
                if (ctrl.GetType() == typeof(ExButton))
                {
                    ExButton eb = (ExButton)ctrl;
                    if (eb.BackColor.ToArgb() == ComplexConstants.DefaultBackColor.ToArgb())
                        eb.UseVisualStyleBackColor = true;
                }
                
                ctrl.Font = this.GetFont(customData);
                
                // If the image file exists, the layout is set for every control except list views,
                // which are sized by ResizeListViewImage. With imageChanged false the method stops
                // there and keeps the current image. A missing file clears the background whatever
                // imageChanged says.
                if (File.Exists(customData.ImageImp.Path))
                {
                    if (!(ctrl is ExListView))
                    {
                        
                        ctrl.BackgroundImageLayout = customData.ImageImp.Layout;
                        
                    }
                    if (!imageChanged)
                        return;
                    Image img = null; 
                    // The image already cached in customData is preferred; otherwise the file is
                    // loaded the same way Load does it.
                    if (customData.ImageImp.OriginalImage != null)
                    {
                        img = customData.ImageImp.OriginalImage;
                    }
                    else if (Path.GetExtension(customData.ImageImp.Path).ToLower().Contains("ico"))
                    {
                        img = new Icon(customData.ImageImp.Path).ToBitmap();
                    }
                    else
                    {
                        img = Image.FromFile(customData.ImageImp.Path);
                    }
                    
                    if (ctrl is ExListView)
                    {
                        if (this.CustomizationDB.ContainsKey(uniqueID))
                            this.CustomizationDB[uniqueID].CustData.ImageImp.OriginalImage = img;
                        this.ResizeListViewImage(((ExListView)ctrl));
                    }
                    else
                        ctrl.BackgroundImage = img;
                }
                else
                {
                    ctrl.BackgroundImage = null;
                }
            }
            catch (Exception exc) { Logger.LogException("f942353f-0e0b-4cf8-96ca-f7a284f4f7d4", exc); }
        }
        /// <summary>
        /// Returns null both when the control has no entry and when the lookup fails, which lets
        /// callers tell "no entry" apart from an empty custom text.
        /// </summary>
        internal String GetCustomText(Control ctrl)
        {
            try
            {
                String uniqueID = ((ICustomizableControl)ctrl).pUniqueID;
                if (this.CustomizationDB.ContainsKey(uniqueID))
                    return this.CustomizationDB[uniqueID].CustData.Text;
            }
            catch (Exception exc) { Logger.LogException("fd522b85-7de8-4940-84b5-9754b5d381c6", exc); }
            
            
            return null;
        }

        /// <summary>
        /// The struct is passed by ref so the caller's own variable is filled; GdiCharSet gives the
        /// byte character set.
        /// </summary>
        internal void SetFont(ref CustomData data, Font font)
        {
            try
            {
                data.FontImp.FamilyName = font.FontFamily.Name;
                data.FontImp.Size = font.Size;
                data.FontImp.Style = font.Style;
                data.FontImp.GraphicsUnit = font.Unit;
                data.FontImp.CharacterSet = font.GdiCharSet;
            }
            catch (Exception exc) { Logger.LogException("b3d8a90a-4b36-4514-a60a-e5c21bd182b8", exc); }
        }
        /// <summary>
        /// Returns null if the Font constructor throws, and callers assign the result directly to
        /// ctrl.Font.
        /// </summary>
        internal Font GetFont(CustomData data)
        {
            try
            {
                return new Font(data.FontImp.FamilyName, data.FontImp.Size, data.FontImp.Style, data.FontImp.GraphicsUnit, data.FontImp.CharacterSet);
            }
            catch (Exception exc) { Logger.LogException("711dbc94-810f-43aa-a87c-b8262a3a14a0", exc); }
            return null;
        }

        /// <summary>
        /// Copies the byte channels of the Color into the int fields.
        /// </summary>
        internal void SetColor(ref ColorImpl colorImpl, Color color)
        {
            try
            {
                colorImpl.Alpha = color.A;
                colorImpl.Red = color.R;
                colorImpl.Green = color.G;
                colorImpl.Blue = color.B;
            }
            catch (Exception exc) { Logger.LogException("bf4f716c-b453-4c4b-aae2-2b8b14a54c2f", exc); }
        }
        /// <summary>
        /// Color.FromArgb throws for any channel outside 0-255; that is logged and Color.Empty is
        /// returned. A default ColorImpl gives transparent black.
        /// </summary>
        internal Color GetColor(ColorImpl colorImpl)
        {
            try
            {
                return Color.FromArgb(colorImpl.Alpha, colorImpl.Red, colorImpl.Green, colorImpl.Blue);
            }
            catch (Exception exc) { Logger.LogException("f333c48d-8f84-4b03-9a3b-907b64fa3a6b", exc); }
            return Color.Empty;
        }
   
       
    }
    /// <summary>
    /// A class, not a struct, so code can change OrigData or CustData through a dictionary lookup
    /// in place. XmlSerializer needs the public parameterless constructor.
    /// </summary>
    [XmlType("CCPAIR")]
    [XmlRoot("TCCPAIR")]
    public class CustomizedControl
    {
        [XmlElement(ElementName = "OD")]
        public CustomizationHelper.CustomData OrigData;
        [XmlElement(ElementName = "CD")]
        public CustomizationHelper.CustomData CustData;

        public CustomizedControl() { }
        public CustomizedControl(CustomizationHelper.CustomData original, CustomizationHelper.CustomData custom)
        {
            this.CustData = custom;
            this.OrigData = original;
        }
    }
}
