using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using EVLENO.Adaptor;
using EVLENO.CustomUI;
using EVLENO.Utility;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    /// Builds VSTO ribbon controls from a CustomUI XML resource. Each element maps to a control
    /// made by the RibbonFactory, and clicks bind to public methods on the adaptor by name.
    /// </summary>
    public static class OfficeRibbonUtility
    {
        /// <summary>
        /// Updates the ribbon.
        /// </summary>
        public static void UpdateRibbon(object ribbonTab, object ribbonBase, object factory, string resourceName, Assembly assembly, IAdaptor adaptor, bool createTab)
        {
            // Check the type to be safe.
            RibbonTab newTab = ribbonTab as RibbonTab;
            // The ribbon arguments come in as object, so each is cast here; a wrong type or a null
            // makes the whole update a silent no-op.
            RibbonBase newRibbon = ribbonBase as RibbonBase;
            RibbonFactory newFactory = factory as RibbonFactory;

            // Nothing is built unless all three ribbon objects are present, so a failed cast never
            // leaves the ribbon half built.
            if ((newTab == null) || (newRibbon == null) || (newFactory == null))
                return;

            // Deserialize the document into its serialized state.
            XmlTextReader textReader = new XmlTextReader(GetResourceText(resourceName, assembly), XmlNodeType.Document, null);
            // A null resolver keeps the reader from fetching external DTDs or entities named in
            // the resource.
            textReader.XmlResolver = null;
            XmlSerializer docSerializer = new XmlSerializer(typeof(EVLENO.CustomUI.CustomUI));
            // The as-cast gives null when the root element deserializes to some other type; the
            // checks below then return without touching the ribbon.
            EVLENO.CustomUI.CustomUI ribbon = docSerializer.Deserialize(textReader) as EVLENO.CustomUI.CustomUI;

            if (ribbon == null)
                return;

            // A CustomUI document with no ribbon element has nothing to add.
            if (ribbon.ribbon == null)
                return;

            // Add the custom tabs to the addin tab.
            foreach (EVLENO.CustomUI.Tab xmlTab in ribbon.ribbon.tabs)
            {
                // When createTab is false, every XML tab merges its groups into the one passed-in
                // tab.
                RibbonTab newAddInTab = newTab;

                if (createTab)
                {
                    // When createTab is true, each XML tab gets its own new tab.
                    newAddInTab = newFactory.CreateRibbonTab();

                    if (newAddInTab != null)
                    {
                        newRibbon.Tabs.Add(newAddInTab);
                        // The new tab's control id is set to the Custom type only after it has
                        // been added to the ribbon's Tabs.
                        newAddInTab.ControlId.ControlIdType = RibbonControlIdType.Custom;
                        newAddInTab.Label = xmlTab.label;
                    }
                }

                // If the factory returns no tab, that XML tab's groups are skipped.
                if (newAddInTab != null)
                {
                    // Go through all the groups that are passed in.
                    foreach (EVLENO.CustomUI.Group xmlGroup in xmlTab.Groups)
                    {
                        // Matching is by group id, so the same XML run twice fills the existing
                        // group rather than adding a duplicate.
                        RibbonGroup newGroup;

                        // Check if the group already exists.
                        RibbonGroup foundGroup = CheckExistingGroup(newAddInTab, xmlGroup);

                        // If a group was found, save it for later use.
                        if (foundGroup != null)
                            newGroup = foundGroup;

                        // If a group was not found, create a new ribbon group.
                        else
                        {
                            // A new group is added to the tab before its label and visibility are
                            // set. An existing group keeps its current label and visibility.
                            newGroup = newFactory.CreateRibbonGroup();
                            newAddInTab.Groups.Add(newGroup);
                            newGroup.Label = xmlGroup.label;
                            newGroup.Visible = xmlGroup.Visible;
                        }

                        // Add the items into the new group.
                        foreach (BaseControl item in xmlGroup.Items)
                        {
                            // An item matches at most one branch, tried in the order below; an
                            // item of any other type is skipped.
                            EVLENO.CustomUI.Button xmlButton = item as EVLENO.CustomUI.Button;
                            EVLENO.CustomUI.CheckBox xmlCheckBox = item as EVLENO.CustomUI.CheckBox;
                            DynamicMenu xmlDynamicMenu = item as DynamicMenu;
                            Gallery xmlGallery = item as Gallery;
                            Separator xmlSeparator = item as Separator;
                            SplitButton xmlSplitButton = item as SplitButton;
                            ToggleButton xmlToggleButton = item as ToggleButton;

                            // If this item is a button, add a button.
                            if (xmlButton != null)
                            {
                                RibbonButton newButton = newFactory.CreateRibbonButton();
                                // The control is added to the group before its properties are set.
                                newGroup.Items.Add(newButton);

                                // Set the button's properties.
                                SetButtonProperties(newButton, xmlButton, adaptor, assembly);
                            }

                            // Check if this item is a checkbox.
                            else if (xmlCheckBox != null)
                            {
                                // Only the label and screentip are copied. No click handler is
                                // wired, so a checkbox's onAction is ignored.
                                RibbonCheckBox newCheckBox = newFactory.CreateRibbonCheckBox();
                                newGroup.Items.Add(newCheckBox);
                                newCheckBox.Label = xmlCheckBox.label;
                                newCheckBox.ScreenTip = xmlCheckBox.screentip;
                            }

                            // If this item is a dynamic menu, add it to a menu.
                            else if (xmlDynamicMenu != null)
                            {
                                RibbonMenu newMenu = newFactory.CreateRibbonMenu();
                                newGroup.Items.Add(newMenu);
                                // A dynamic menu is added empty; its items are not built here.
                                newMenu.Dynamic = true;
                                newMenu.Label = xmlDynamicMenu.label;
                                newMenu.ScreenTip = xmlDynamicMenu.screentip;
                                newMenu.Enabled = xmlDynamicMenu.Enabled;
                                newMenu.OfficeImageId = xmlDynamicMenu.imageMso;
                                newMenu.ShowImage = xmlDynamicMenu.showImage;
                                newMenu.OfficeImageId = xmlDynamicMenu.imageMso;

                                if (xmlDynamicMenu.size == EVLENO.CustomUI.Size.large)
                                    newMenu.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
                                else
                                    newMenu.ControlSize = RibbonControlSize.RibbonControlSizeRegular;

                                newMenu.SuperTip = xmlDynamicMenu.supertip;
                                newMenu.Visible = xmlDynamicMenu.Visible;
                            }

                            // If this item is a gallery, add it.
                            else if (xmlGallery != null)
                            {
                                RibbonGallery newGallery = newFactory.CreateRibbonGallery();
                                newGroup.Items.Add(newGallery);
                                newGallery.Visible = true;
                                newGallery.Label = xmlGallery.label;
                                newGallery.ShowImage = xmlGallery.showImage;

                                 // A gallery with no buttons is added empty.
                                 if (xmlGallery.Buttons != null)
                                 {
                                     // Loop through all the gallery buttons and add it to the group.
                                     foreach (EVLENO.CustomUI.Button xmlButton2 in xmlGallery.Buttons)
                                     {
                                         // Add a new button.
                                         RibbonButton newButton = newFactory.CreateRibbonButton();
                                         // Gallery buttons go into the group right after the
                                         // gallery, not into the gallery itself.
                                         newGroup.Items.Add(newButton);

                                         // Set the button's properties.
                                         SetButtonProperties(newButton, xmlButton2, adaptor, assembly);
                                     }
                                 }
                            }
                            else if (xmlSeparator != null)
                            {
                                RibbonSeparator newSeparator = newFactory.CreateRibbonSeparator();
                                newGroup.Items.Add(newSeparator);

                            }
                            // If this item is a split button, add it.
                            else if (xmlSplitButton != null)
                            {
                                // The split button's own image is loaded before the split button
                                // is added to the group.
                                RibbonSplitButton newSplitButton = newFactory.CreateRibbonSplitButton();

                                // If an image is requested, create it.
                                if ((xmlSplitButton.button != null) && (!string.IsNullOrEmpty(xmlSplitButton.button.ImageName)))
                                    newSplitButton.Image = GetResourceImage(xmlSplitButton.button.ImageName, assembly);

                                newGroup.Items.Add(newSplitButton);

                                // Check the menu to be safe.
                                if ((xmlSplitButton.menu != null) && (xmlSplitButton.menu.Items != null))
                                {
                                    // Go through all the items in the menu.
                                    foreach (object menuItem in xmlSplitButton.menu.Items)
                                    {
                                        // Only Button entries in the menu become items; other menu
                                        // entries are skipped.
                                        EVLENO.CustomUI.Button menuButton = menuItem as EVLENO.CustomUI.Button;

                                        // If the item is a button, add it to the split button.
                                        if (menuButton != null)
                                        {
                                            RibbonButton newButton = newFactory.CreateRibbonButton();
                                            SetButtonProperties(newButton, menuButton, adaptor, assembly);
                                            // Menu buttons are configured before they are added to
                                            // the split button.
                                            newSplitButton.Items.Add(newButton);
                                        }
                                    }
                                }

                                // This size comes from the split button element. The inner
                                // button's size, when present, is applied below and wins.
                                if (xmlSplitButton.size == EVLENO.CustomUI.Size.large)
                                    newSplitButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
                                else
                                    newSplitButton.ControlSize = RibbonControlSize.RibbonControlSizeRegular;

                                newSplitButton.Visible = xmlSplitButton.Visible;

                                if (xmlSplitButton.button != null)
                                {
                                    // The inner button supplies enabled, image, label and the
                                    // final size. Its onAction is never wired, so the split button
                                    // itself has no click handler.
                                    newSplitButton.Enabled = xmlSplitButton.button.Enabled;
                                    newSplitButton.Visible = xmlSplitButton.Visible;
                                    newSplitButton.OfficeImageId = xmlSplitButton.button.imageMso;
                                    newSplitButton.Label = xmlSplitButton.button.label;

                                    if (xmlSplitButton.button.size == EVLENO.CustomUI.Size.large)
                                        newSplitButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
                                    else
                                        newSplitButton.ControlSize = RibbonControlSize.RibbonControlSizeRegular;
                                }
                            }

                            // If this item is a toggle button, add it.
                            else if (xmlToggleButton != null)
                            {
                                RibbonToggleButton newToggleButton = newFactory.CreateRibbonToggleButton();
                                newGroup.Items.Add(newToggleButton);
                                // The toggle is always made visible; the XML visibility value is
                                // not read.
                                newToggleButton.Visible = true;
                                newToggleButton.Label = xmlToggleButton.label;
                                newToggleButton.ScreenTip = xmlToggleButton.screentip;

                                if (xmlToggleButton.size == EVLENO.CustomUI.Size.large)
                                    newToggleButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
                                else
                                    newToggleButton.ControlSize = RibbonControlSize.RibbonControlSizeRegular;

                                newToggleButton.SuperTip = xmlToggleButton.supertip;

                                // The same click wiring as buttons, so onAction must name a method
                                // that matches RibbonControlEventHandler.
                                SetClickEventHandler(newToggleButton, xmlToggleButton, adaptor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the existing group.
        /// </summary>
        private static RibbonGroup CheckExistingGroup(RibbonTab newTab, EVLENO.CustomUI.Group xmlGroup)
        {
            // Returns the first group in the tab whose Id equals the XML id. Null entries in
            // Groups are skipped.
            foreach (RibbonGroup group in newTab.Groups)
            {
                // If the group to be added/updated already exists, return it.
                if ((group != null) && group.Id == xmlGroup.id)
                    return group;
            }

            // No group was found.
            return null;
        }

        /// <summary>
        /// Sets the button properties.
        /// </summary>
        private static void SetButtonProperties(RibbonButton newButton, EVLENO.CustomUI.Button xmlButton, IAdaptor adaptor, Assembly assembly)
        {
            // Copies the XML button settings onto a ribbon button and wires its click handler.
            newButton.Enabled = xmlButton.Enabled;
            newButton.Visible = xmlButton.Visible;
            newButton.ShowImage = xmlButton.ShowImage;

            // If an image is requested, create it.
            if (!string.IsNullOrEmpty(xmlButton.ImageName))
                newButton.Image = GetResourceImage(xmlButton.ImageName, assembly);

            // Set all the button properties.
            newButton.Label = xmlButton.label;

            // Any size other than large, including an unset one, becomes regular.
            if (xmlButton.size == EVLENO.CustomUI.Size.large)
                newButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            else
                newButton.ControlSize = RibbonControlSize.RibbonControlSizeRegular;

            newButton.ScreenTip = xmlButton.screentip;
            // An empty or missing onAction leaves the button with no click handler.
            SetClickEventHandler(newButton, xmlButton, adaptor);
        }

        /// <summary>
        /// Sets the on click event handler.
        /// </summary>
        private static void SetClickEventHandler(RibbonControl newButton, BaseButton xmlButton, IAdaptor adaptor)
        {
            // onAction names a public instance method on the adaptor's runtime type.
            if (!string.IsNullOrEmpty(xmlButton.onAction))
            {
                // Get the method information.
                MethodInfo methodInfo = adaptor.GetType().GetMethod(xmlButton.onAction);

                // An onAction naming no such method is silently ignored. The lookup takes no
                // parameter types, so two public overloads with that name make GetMethod throw.
                if (methodInfo != null)
                {
                    // Create the "click" delegate for the button.
                    Delegate clickDelegate = Delegate.CreateDelegate(
                        typeof(RibbonControlEventHandler), adaptor, methodInfo);

                    // Attach the click delegate to the click event.
                    var eventInfo =
                        newButton.GetType().GetEvent("Click");

                    // The Click event is looked up by reflection so that buttons and toggle
                    // buttons share this code.
                    if (eventInfo != null)
                        eventInfo.AddEventHandler(newButton, clickDelegate);
                }
            }
        }

        /// <summary>
        /// Gets the resource text.
        /// </summary>
        private static string GetResourceText(string resourceName, Assembly assembly)
        {
            // Enumerate all resource names for my assembly and load the ones we're looking for.
            foreach (string resourceNameInAssembly in assembly.GetManifestResourceNames())
            {
                // Is this the resource we're looking for?
                if (resourceNameInAssembly.ToLower().Contains(resourceName.ToLower()))
                {
                    // Yes it is. Open the stream.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceNameInAssembly))
                    {
                        // A null stream moves on to the next resource name.
                        if (stream != null)
                        {
                            // Read the file into a StreamReader and return it.
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }

            // Returns null when nothing matches.
            return null;
        }

        /// <summary>
        /// Gets the resource image.
        /// </summary>
        private static Bitmap GetResourceImage(string resourceName, Assembly assembly)
        {
            // Enumerate all resource names for my assembly and load the ones we're looking for.
            foreach (string resourceNameInAssembly in assembly.GetManifestResourceNames())
            {
                // Is this the resource we're looking for?
                if (resourceNameInAssembly.ToLower().Contains(resourceName.ToLower()))
                {
                    // Yes it is. Open the stream.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceNameInAssembly))
                    {
                        if (stream != null)
                        {
                            // The stream is disposed as soon as this returns, so the returned
                            // Bitmap is a copy that does not depend on it.
                            using (Bitmap source = new Bitmap(stream))
                            {
                                return new Bitmap(source);
                            }
                        }
                    }
                }
            }

            // Returns null when nothing matches, so the control's image is set to null.
            return null;
        }

        /// <summary>
        /// Gives a tree view the explorer look with hot tracking and full-row select. Any failure
        /// is logged and never rethrown.
        /// </summary>
        public static void ChangeTreeViewStyle(TreeView treeView)
        {
            try
            {
                // Reading Handle creates the window if it does not exist yet.
                WinAPI.SetWindowTheme(treeView.Handle, "explorer", null);
                treeView.HotTracking = true;
                treeView.FullRowSelect = true;
                treeView.ShowLines = false;
                // The height is set to 14 pixels.
                treeView.Height = 14;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(OfficeRibbonUtility), ex);
            }
        }
    }
}
