/*
 * Shows a count of datastore items for each content type, plus a total, filled in when the dialog
 * loads. It reads the display names from the main window's show/hide combo box and gets the counts
 * from a content-type factory. When the factory returns as many types as there are names, the
 * counts are reordered to follow the combo box. Any failure is logged and reported with a generic
 * error box.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Nokia.NokiaPhotos.NPResources;
using System;
using System.Windows.Controls;

using Nokia.MPlatform.MItems;
using LBContentTypeLib;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPItemCountDialog : NPDialogBase
    {
        public NPItemCountDialog()
        {
            InitializeComponent();
            Title = NPResourceUtilities.GetUIString("dia_item_count_title");
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnClose(sender, e);
        }

        private void NPDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> checkedViews = new List<string>();
                ComboBox combo = NPUIGlobals.MainWindow.ShowHide;
                // Collects every checkbox label in the combo box, checked or not, in display
                // order; items without checkbox content or without a string label are skipped.
                foreach (ComboBoxItem item in combo.Items)
                {
                    if (item.HasContent && item.Content is CheckBox)
                    {
                        CheckBox cbx = item.Content as CheckBox;
                        if (cbx.HasContent && cbx.Content is string)
                        {
                            checkedViews.Add(cbx.Content as string);
                        }
                    }
                }

                string countText = NPResourceUtilities.GetUIString("dia_item_count_text") + "\n\n";

                NPCTFactoryClass factory = new NPCTFactoryClass();
                factory.ConnectionInfo = NPUIGlobals.ConnectionInfo;
                factory.DataStore = NPUIGlobals.PageTimeline.GetDS();
                IMEnum typesWithCount = (IMEnum)factory.InformationWithCount;

                // Reordering runs only when the numbers match. Each matched type moves to the new
                // list and is removed from the source, so two equal names can't match the same
                // entry; a name with no match adds nothing.
                if (typesWithCount.Count == checkedViews.Count)
                {
                    IMEnum types = new MEnumClass();
                    foreach (string type in checkedViews)
                    {
                        for (int i = 0; i < typesWithCount.Count; ++i)
                        {
                            ILBContentTypeInfo typeWithCount = (ILBContentTypeInfo)typesWithCount[i];
                            if (typeWithCount.DisplayName == type)
                            {
                                types.Add(typeWithCount);
                                typesWithCount.Remove(typeWithCount);
                                break;
                            }
                        }
                    }
                    typesWithCount = types;
                }

                int totalCount = 0;

                // Each line reads "Name: count" with culture grouping, e.g. 1500 items under en-US
                // gives "Name: 1,500"; the counts are summed into totalCount as they are printed.
                for (int i = 0; i < typesWithCount.Count; ++i)
                {
                    ILBContentTypeInfo typeWithCount = (ILBContentTypeInfo)typesWithCount[i];
                    totalCount += typeWithCount.ObjectCount;
                    string countInfo = String.Format(NPUIGlobals.UserCultureInfo,
                        "{0}: {1:n0}\n", typeWithCount.DisplayName, typeWithCount.ObjectCount);
                    countText += countInfo;
                }

                // Any <TOTAL_COUNT> marker in the intro resource text is replaced with the grouped
                // total once all types are added.
                countText = countText.Replace("<TOTAL_COUNT>", totalCount.ToString("n0", NPUIGlobals.UserCultureInfo));
                CountText.Text = countText;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), Title,
                        MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }

    }
}
