/*
 * Runs a seven-step print-ordering wizard in a WPF dialog. The steps are provider selection, order
 * placement, customer details, shipping, payment, confirmation and a done page, each a tab of
 * tab_control. In Loaded the window binds each tab's controls to the matching part of an
 * XpressPrintController, and it moves between tabs only through Back and Next, keeping just the
 * current tab item enabled. Next saves or validates the step being left, and the tab selection
 * handler sets up the buttons for the step being entered, opening the order on the confirm tab and
 * starting checkout on a BackgroundWorker on the done tab. Closing depends on the controller's
 * IsClosed and IsDone flags, and a custom Tab key handler cycles focus through the two information
 * forms and the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Nokia.PCFramework.UI.Controls;


namespace Nokia.NokiaPhotos.XpressPrint
{
    public partial class XpressPrintWindow : NPDialogBase
    {
        /// <summary>
        /// A new worker is created for each checkout in ProcessOrder, so this field holds only the
        /// most recent one.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Shared with the rest of the ordering code. The constructor points the controller's
        /// Window back at this dialog, and every handler reads wizard state and data from it.
        /// </summary>
        private XpressPrintController _xpController = null;

        /// <summary>
        /// Tab indices in the order of the tabs in tab_control. Back and Next move by exactly one
        /// index, so the steps must stay adjacent and in this order.
        /// </summary>
        const int TabSelectServiceProvider = 0;
        const int TabPlaceOrder = 1;
        const int TabCustomerInformation = 2;
        const int TabShippingInformation = 3;
        const int TabPayment = 4;
        const int TabConfirmOrder = 5;
        const int TabDone = 6;

        //--------------------------------------------------------------------------------------------
        #region constructor
        /// <summary>
        /// XpressPrintWindow Constructor
        /// </summary>
        /// <param name="controller"></param>
        public XpressPrintWindow(XpressPrintController controller)
        {
            // The named controls must exist before anything else touches them. Data binding is
            // left to the Loaded handler, when the visual tree is complete.
            InitializeComponent();
            _xpController = controller;
            // Gives the controller a route back to this window, so controller code can reach the
            // dialog while the wizard runs.
            _xpController.Window = this;
            // Data contexts and property-change subscriptions are set up only once the window has
            // loaded, not in the constructor.
            this.Loaded += new RoutedEventHandler(XpressPrintWindow_Loaded);
        }
        #endregion

        //------------------------------------------------------------------------------------------
        #region public methode
        public Button Next_Button
        {
            // Exposes the Next button so code outside the window can read or change its state.
            get { return this.btn_next; }
        }

        /// <summary>
        /// Handle the event when validation error is triggered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Disables Next while a binding reports a new validation error and enables it again
            // when an error is removed. For example, an invalid value added to a field turns Next
            // off, and correcting the value turns it back on.
            this.btn_next.IsEnabled = (e.Action != ValidationErrorEventAction.Added);
        }

        /// <summary>
        /// Overrides the close behaviour
        /// </summary>
        /// <param name="e"></param>
        /// 
        protected override void OnClosing(CancelEventArgs e)
        {
            // The close is allowed only by one of the branches below. Any other case, including a
            // No answer to the prompt, leaves the window open.
            e.Cancel = true;    // we always cancel close

            // OnClose and the Loaded failure path set IsClosed before calling Close, so their
            // Close call arrives here already approved and skips the prompt.
            if (_xpController.IsClosed ||
                _xpController.IsDone)
            {
                // can close without warning
                e.Cancel = false;
            }
            else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabSelectServiceProvider)
            {
                // can close without warning
                NPUIGlobals.XpressPrintController = null;
                // On the first step nothing has been ordered yet, so the global controller
                // reference is cleared and the window closes without asking.
                _xpController.IsClosed = true;
                e.Cancel = false;

            }
            else if (NPMessageBox.Show(this,
                NPResourceUtilities.GetUIString("IDS_OP_CLOSE_WINDOW"),
                NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                MessageBoxButton.YesNo,
                ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
            {
                // there are pending orders to be saved to the Xpressprint log
                // note:
                // the timer will not be closed, so orders are still tracked
                NPUIGlobals.XpressPrintController = null;
                // Confirmed close from a later step: the controller is marked closed and released
                // from the global reference, as in the other closing paths.
                _xpController.IsClosed = true;
                e.Cancel = false;

            }
            // Hands focus back to the main window only when the close really goes ahead.
            if (e.Cancel == false)
            {
                NPUIGlobals.MainWindow.Activate();
            }

        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XpressPrintWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // If any binding step fails, the dialog tears itself down instead of showing a partly
            // bound wizard.
            try
            {
                this.ShowInTaskbar = false;

                // The provider list binds to the provider manager, which OnTabSelectionChanged and
                // OnNext later query for the chosen provider.
                service_providers.DataContext = _xpController.Order.ProviderTab.ServiceProviderManager;
                your_images_lst.DataContext = _xpController.ImagesToPrint;
                // Preselects the first image, which through SelectionChangedMyImagesList marks
                // that print object as selected.
                your_images_lst.SelectedIndex = 0;

                subtotal.DataContext = _xpController;
                // The basic and additional lists of each information step share one data context,
                // so both halves edit the same tab object.
                basic_customer_info_lst.DataContext = _xpController.CustomerInfoTab;
                add_customer_info_lst.DataContext = _xpController.CustomerInfoTab;

                basic_shipping_info_lst.DataContext = _xpController.DeliveryInfoTab;
                add_shipping_info_lst.DataContext = _xpController.DeliveryInfoTab;

                payment_tab.DataContext = _xpController.PaymentTab;

                confirm_order_costs.DataContext = _xpController.ConfirmTab;

                thanks_tab.DataContext = _xpController.ThanksTab;

                // All three form tabs report their property changes to one handler.
                _xpController.CustomerInfoTab.PropertyChanged += CustomerInfoPropertyChanged;
                _xpController.DeliveryInfoTab.PropertyChanged += CustomerInfoPropertyChanged;
                _xpController.PaymentTab.PropertyChanged += CustomerInfoPropertyChanged;
            }
            catch (Exception)
            {
                // Marking the controller closed first lets the Close call pass through OnClosing
                // without a confirmation prompt.
                NPUIGlobals.XpressPrintController = null;
                _xpController.IsClosed = true;
                this.Close();
            }
        }

        #endregion

        #region general event handlers

        /// <summary>
        /// updates the next button when the user types a value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void UserValueChanged(object sender, KeyEventArgs e)
        {
            // Called on key input. It re-checks whether the mandatory fields of the current form
            // step are filled and enables Next to match. On any other step the button is left as
            // it is.
            if (this.tab_control.SelectedIndex == XpressPrintWindow.TabCustomerInformation)
            {
                this.btn_next.IsEnabled = _xpController.CustomerInfoTab.MandatoryFilled;
            }
            else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabShippingInformation)
            {
                this.btn_next.IsEnabled = _xpController.DeliveryInfoTab.MandatoryFilled;
            }
            else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabPayment)
            {
                // Same rule for the payment step, using the payment tab's own MandatoryFilled
                // check.
                btn_next.IsEnabled = _xpController.PaymentTab.MandatoryFilled;
            }
        }
        /// <summary>
        /// receives property changes of the information tabs
        /// </summary>
        /// 
        private void CustomerInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion

        #region top right toolbar event handlers
        /// <summary>
        /// handles close tool button
        /// </summary>
        /// <param name="sender">ref - object to inform</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Once the order is done, or while still on the first step, the window closes at once.
            // Setting IsClosed before Close keeps OnClosing from prompting a second time.
            if (_xpController.IsDone ||
                this.tab_control.SelectedIndex == XpressPrintWindow.TabSelectServiceProvider)
            {
                // there aren't any pending orders, so we allow close dialog
                NPUIGlobals.XpressPrintController = null;
                _xpController.IsClosed = true;
                this.Close();
            }
            else if (NPMessageBox.Show(this,
                NPResourceUtilities.GetUIString("IDS_OP_CLOSE_WINDOW"),
                NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                MessageBoxButton.YesNo,
                ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
            {
                // there are pending orders to be saved to the Xpressprint log
                // note:
                // the timer will not be closed, so orders are still tracked
                NPUIGlobals.XpressPrintController = null;
                // IsClosed must be set before Close, otherwise OnClosing would show the same
                // confirmation again.
                _xpController.IsClosed = true;
                this.Close();
            }
        }

        /// <summary>
        /// handles help tool button
        /// </summary>
        /// <param name="sender">ref - object to inform</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnHelp(object sender, RoutedEventArgs e)
        {
            // Opens the help topic for ordering prints, whatever step is showing.
            WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_ORDER_PRINTS);
        }


        #endregion

        #region select service provider
        /// <summary>
        /// handles remove button used inside the tab item of service provider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRemoveItem(object sender, RoutedEventArgs e)
        {
            // Each row's remove button carries its print object in Tag. The item is removed only
            // after the user confirms.
            if (sender is Button)
            {
                if (NPMessageBox.Show(this,
                    NPResourceUtilities.GetUIString("IDS_OP_REMOVE_ITEM_FROM_ORDER"),
                    NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                    MessageBoxButton.YesNo,
                    ENPMessageBoxIcon.IconExclamation) == MessageBoxResult.Yes)
                {
                    // The Tag is cast with "as", so a Tag that is not an XPressPrintObject reaches
                    // the controller as null.
                    _xpController.RemoveItem((sender as Button).Tag as XPressPrintObject);
                }
            }
        }

        /// <summary>
        /// handles cancel printing button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelOrder(object sender, RoutedEventArgs e)
        {
            // Abandoning the order is left entirely to the controller, and the window's tab and
            // button state is not changed here.
            _xpController.AbortOrder();
        }
        #endregion

        #region place order event handlers
        /// <summary>
        /// handles duplicate button inside the picture list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDuplicateItem(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Duplicates the print object stored in the clicked button's Tag, so each row's
                // button acts on its own image.
                _xpController.DuplicateImage((sender as Button).Tag as XPressPrintObject);
            }
        }


        /// <summary>
        /// handles copy button used inside the tab item of service provider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCopyOptionsToAllItems(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // The row whose button was clicked is the source whose options the controller
                // copies to every other item.
                _xpController.CopyOptionsToAllItems((sender as Button).Tag as XPressPrintObject);
            }
        }
        #endregion

        #region Manage ClickPanel buttons
        #region back button
        /// <summary>
        ///  Back button go to the previous wizard tab
        /// </summary>
        /// <param name="sender">ref - object to inform</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnBack(object sender, RoutedEventArgs e)
        {
            // The tab leaving the view is disabled and the one arriving is enabled, so only the
            // current step's tab header can be selected and the user cannot jump around the
            // wizard.
            if (sender is Button)
            {
                (this.tab_control.SelectedItem as TabItem).IsEnabled = false;
                // Moves one step back by index. There is no lower bound check here, because Back
                // is disabled on the first step by OnTabSelectionChanged.
                this.tab_control.SelectedIndex += -1;
                (this.tab_control.SelectedItem as TabItem).IsEnabled = true;
            }
        }
        #endregion
        #region next button
        /// <summary>
        ///  Next button go to the next wizard tab
        /// </summary>
        /// <param name="sender">ref - object to inform</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnNext(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Before leaving the first step, the controller must accept the chosen provider.
                // If it refuses, the wizard stays on this tab.
                if (this.tab_control.SelectedIndex == XpressPrintWindow.TabSelectServiceProvider)
                {
                    if (!_xpController.SelectServiceProvider())
                    {
                        return;
                    }
                    // The provider tab is closed only after selection succeeds, and then the
                    // chosen provider's terms are loaded into the TermsAndConditions document for
                    // the next step.
                    _xpController.Order.ProviderTab.Close();
                    // show the terms and conditions of the selected provider
                    ServiceProvider provider = _xpController.OnlinePrintingController.SelectedProvider;
                    TermsAndConditions.Document =
                        NPRichMessageBox.StringToFlowDocument(
                        provider.TacMessage, System.Windows.Media.Brushes.Black);
                }
                // customer information tab
                else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabCustomerInformation)
                {
                    // Saves the customer details first, so the delivery step has them to copy from
                    // when it is shown.
                    _xpController.CustomerInfoTab.SaveInformation();
                    _xpController.DeliveryInfoTab.CopyFromCustomerInfo();
                }
                // shipping information tab
                else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabShippingInformation)
                {
                    // Shipping details are saved when the user leaves the shipping step. The
                    // payment and confirm steps are not saved here.
                    _xpController.DeliveryInfoTab.SaveInformation();
                }
                (this.tab_control.SelectedItem as TabItem).IsEnabled = false;
                // Advances exactly one tab, using the same disable-old and enable-new swap as
                // OnBack so only the current step's tab stays usable.
                this.tab_control.SelectedIndex += 1;
                (this.tab_control.SelectedItem as TabItem).IsEnabled = true;
            }
        }
        #endregion
        #endregion

        #region tab key
        /// <summary>
        /// Tab key moves the input focus through the fields
        /// of the customer and shipping information tabs
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only the Tab key is intercepted. All other keys keep their normal handling.
            if (e.Key != Key.Tab) return;
            // Shift counts as held if either Shift key is down, which reverses the direction of
            // the focus cycle.
            bool isShiftKeyHeld = (e.KeyboardDevice.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0
                || (e.KeyboardDevice.GetKeyStates(Key.RightShift) & KeyStates.Down) > 0;

            // Each form step has a list of basic fields and a list of optional fields, and focus
            // moves through them in that order.
            ListBox basic, optional;

            if (this.tab_control.SelectedIndex == XpressPrintWindow.TabCustomerInformation)
            {
                basic = this.basic_customer_info_lst;
                optional = this.add_customer_info_lst;
            }
            else if (this.tab_control.SelectedIndex == XpressPrintWindow.TabShippingInformation)
            {
                basic = this.basic_shipping_info_lst;
                optional = this.add_shipping_info_lst;
            }
            else
            {
                // On steps without forms, Tab keeps its default WPF behaviour.
                return;
            }
            // From here the key is always marked handled, so default Tab navigation is suppressed
            // even when focus sits on something outside the lists and the three buttons; in that
            // case focus does not move.
            e.Handled = true;
            // Forward cycle: basic fields, then optional fields, then Back, Next, Cancel, and
            // round to the first basic field.
            if (!isShiftKeyHeld)
            {
                ListBoxItem currentItem = GetFocusedListBoxItem(basic);
                if (currentItem != null)
                {
                    int currentIndex = GetIndexForItem(basic, currentItem);
                    // Asks for the next field by index. For example, with three basic fields and
                    // focus on index 2, index 3 is out of range and gives null, so focus moves on
                    // to the optional list.
                    ListBoxItem item = GetListBoxItem(basic, currentIndex + 1);
                    if (item != null)
                    {
                        SetFocus(item);
                    }
                    else
                    {
                        // After the last basic field, focus moves to the first optional field, or
                        // to Back when the optional list is empty.
                        item = GetListBoxItem(optional, 0);
                        if (item != null)
                        {
                            SetFocus(item);
                        }
                        else
                        {
                            this.btn_back.Focus();
                        }
                    }
                }
                else if ((currentItem = GetFocusedListBoxItem(optional)) != null)
                {
                    // The same step-forward logic inside the optional list. Past the last optional
                    // field, focus goes to Back.
                    int currentIndex = GetIndexForItem(optional, currentItem);
                    ListBoxItem item = GetListBoxItem(optional, currentIndex + 1);
                    if (item != null)
                    {
                        SetFocus(item);
                    }
                    else
                    {
                        this.btn_back.Focus();
                    }
                }
                else
                {
                    // When focus is on one of the buttons, Tab moves Back to Next, Next to Cancel,
                    // and Cancel to the first basic field.
                    if (this.btn_back.IsFocused)
                    {
                        this.btn_next.Focus();
                    }
                    else if (this.btn_next.IsFocused)
                    {
                        this.btn_cancel.Focus();
                    }
                    else if (this.btn_cancel.IsFocused)
                    {
                        ListBoxItem item = GetListBoxItem(basic, 0);
                        SetFocus(item);
                    }
                }
            }
            else
            {
                // Reverse cycle: the first basic field goes to Cancel, and the first optional
                // field goes to the last basic field.
                ListBoxItem currentItem = GetFocusedListBoxItem(basic);
                if (currentItem != null)
                {
                    int currentIndex = GetIndexForItem(basic, currentItem);
                    // Index minus one is -1 on the first field, which GetListBoxItem turns into
                    // null, so focus leaves the list.
                    ListBoxItem item = GetListBoxItem(basic, currentIndex - 1);
                    if (item != null)
                    {
                        SetFocus(item);
                    }
                    else
                    {
                        this.btn_cancel.Focus();
                    }
                }
                else if ((currentItem = GetFocusedListBoxItem(optional)) != null)
                {
                    int currentIndex = GetIndexForItem(optional, currentItem);
                    ListBoxItem item = GetListBoxItem(optional, currentIndex - 1);
                    if (item != null)
                    {
                        SetFocus(item);
                    }
                    else
                    {
                        // GetLastListBoxItem needs at least one item in the basic list.
                        item = GetLastListBoxItem(basic);
                        SetFocus(item);
                    }
                }
                else if (this.btn_back.IsFocused)
                {
                    // From Back, Shift+Tab goes to the last optional field if the optional list
                    // has any items, otherwise to the last basic field.
                    ListBoxItem item = GetListBoxItem(optional, 0) != null ? GetLastListBoxItem(optional) : GetLastListBoxItem(basic);
                    SetFocus(item);
                }
                else if (this.btn_next.IsFocused)
                {
                    this.btn_back.Focus();
                }
                else if (this.btn_cancel.IsFocused)
                {
                    this.btn_next.Focus();
                }
            }
        }

        #region Handling input focus

        /// <summary>
        /// Finds the position of a container among the ListBoxItem descendants that FindChildItems
        /// collects from the list. It throws if the container is not among them, so callers only
        /// pass containers found in the same list.
        /// </summary>
        private int GetIndexForItem(ListBox lb, ListBoxItem lbi)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            ApplicationUtilities.FindChildItems(typeof(ListBoxItem), lb, ref children);
            for (int i = 0; i < children.Count; i++)
            {
                if (lbi == children[i])
                {
                    return i;
                }
            }
            throw new Exception("No such item");
        }

        /// <summary>
        /// set the input focus to the UI which is wrapped into a listboxitem
        /// </summary>
        /// <param name="lbi"></param>
        /// 

        private void SetFocus(ListBoxItem lbi)
        {
            // Focus goes to the first visible PasswordBox in the item, otherwise the first visible
            // NPTextBox, otherwise the first NComboBox whatever its visibility. If none of these
            // exists, focus does not move.
            List<DependencyObject> children = new List<DependencyObject>();
            ApplicationUtilities.FindChildItems(typeof(PasswordBox), lbi, ref children);
            foreach (PasswordBox item in children)
            {
                if (item.Visibility != Visibility.Collapsed)
                {
                    item.Focus();
                    return;
                }
            }
            children.Clear();
            ApplicationUtilities.FindChildItems(typeof(NPTextBox), lbi, ref children);
            foreach (NPTextBox item in children)
            {
                if (item.Visibility != Visibility.Collapsed)
                {
                    item.Focus();
                    return;
                }
            }
            children.Clear();
            ApplicationUtilities.FindChildItems(typeof(NComboBox), lbi, ref children);
            // Unlike the two loops above, combo boxes are not filtered by visibility, and the
            // first one found gets focus.
            foreach (NComboBox item in children)
            {
                item.Focus();
                return;
            }
        }

        /// <summary>
        /// Returns the last ListBoxItem descendant. The list must hold at least one. When it is
        /// empty, the index -1 makes List throw ArgumentOutOfRangeException.
        /// </summary>
        private ListBoxItem GetLastListBoxItem(ListBox box)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            ApplicationUtilities.FindChildItems(typeof(ListBoxItem), box, ref children);
            return children[children.Count - 1] as ListBoxItem;
        }

        /// <summary>
        /// Returns null instead of throwing when the index falls outside the list, and OnKeyDown
        /// relies on that null to detect the start and end of a list.
        /// </summary>
        private ListBoxItem GetListBoxItem(ListBox box, int index)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            ApplicationUtilities.FindChildItems(typeof(ListBoxItem), box, ref children);
            if (index >= 0 && index < children.Count)
            {
                return children[index] as ListBoxItem;
            }
            return null;
        }

        /// <summary>
        /// Finds which item container holds the focused input. It checks every item's visible
        /// focused NPTextBox, then its focused NComboBox, then its visible focused PasswordBox, and
        /// returns the first container that matches, or null when focus is outside the list.
        /// </summary>
        private ListBoxItem GetFocusedListBoxItem(ListBox box)
        {
            ItemCollection items = box.Items;
            foreach (object item in items)
            {
                // Works from the data items back to their generated containers, so it depends on
                // the containers having been created for the items.
                ListBoxItem current = (ListBoxItem)box.ItemContainerGenerator.ContainerFromItem(item);
                List<DependencyObject> children = new List<DependencyObject>();
                ApplicationUtilities.FindChildItems(typeof(NPTextBox), current, ref children);
                foreach (NPTextBox obj in children)
                {
                    if (obj.IsFocused && obj.Visibility != Visibility.Collapsed)
                    {
                        return current;
                    }
                }
                children.Clear();
                ApplicationUtilities.FindChildItems(typeof(NComboBox), current, ref children);
                foreach (NComboBox obj in children)
                {
                    if (obj.IsFocused)
                    {
                        return current;
                    }
                }
                children.Clear();
                ApplicationUtilities.FindChildItems(typeof(PasswordBox), current, ref children);
                foreach (PasswordBox obj in children)
                {
                    if (obj.IsFocused && obj.Visibility != Visibility.Collapsed)
                    {
                        return current;
                    }
                }
            }

            return null;
        }

        #endregion
        #endregion
        #region event handler when switch the wizard tabs
        /// <summary>
        /// monitors when user selects a tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTabSelectionChanged(object sender, RoutedEventArgs e)
        {
            TabControl tabCtrl = sender as TabControl;
            if (tabCtrl == null)
            {
                return;
            }

            // Both buttons start enabled for every step, and each case below narrows them.
            this.btn_back.IsEnabled = true;
            this.btn_next.IsEnabled = true;

            switch (tabCtrl.SelectedIndex)
            {
                #region Service provider
                case TabSelectServiceProvider:
                    // you can't go back before tbis tab which is the first tab
                    this.btn_back.IsEnabled = false;
                    // Next stays off on the first step until a provider is selected in the
                    // manager.
                    if (_xpController.ProviderTab.ServiceProviderManager.SelectedProvider == null)
                    {
                        this.btn_next.IsEnabled = false;
                    }
                    else
                    {
                        this.btn_next.IsEnabled = true;
                    }
                    return;
                #endregion

                #region Place order
                case TabPlaceOrder:
                    // From the order step onward the terms button is visible. This case returns
                    // early, so the last-tab check at the end is skipped.
                    btnTermsCond.Visibility = Visibility.Visible;
                    return;
                #endregion

                #region user information
                case TabCustomerInformation:
                    this.btn_next.IsEnabled = _xpController.CustomerInfoTab.MandatoryFilled;
                    break;
                #endregion
                #region delivery information
                case TabShippingInformation:
                    this.btn_next.IsEnabled = _xpController.DeliveryInfoTab.MandatoryFilled;
                    break;
                #endregion
                #region payment
                case TabPayment:
                    // Restores the normal Next label, which the confirm step replaces with a
                    // Confirm label, when the user goes back from confirm to payment.
                    this.btn_next.Content = NPResourceUtilities.GetUIString("IDS_TOOL_TIP_NEXT");
                    btn_next.IsEnabled = _xpController.PaymentTab.MandatoryFilled;
                    break;
                #endregion
                #region confirm order
                case TabConfirmOrder:
                    // The order must be opened before confirmation can be shown. If opening fails,
                    // the wizard steps back to payment and the setup below is skipped.
                    if (!_xpController.OpenOrder())
                    {
                        tab_control.SelectedIndex -= 1;
                        return;
                    }
                    this.btn_next.Content = NPResourceUtilities.GetUIString("IDS_CONFIRM");
                    break;
                #endregion
                #region done tab
                case TabDone:
                    // Cancel is disabled while checkout is started. ProcessOrder returns as soon
                    // as the background worker is launched, so the rest of this case runs at once.
                    this.btn_cancel.IsEnabled = false;
                    ProcessOrder();
                    this.btn_back.IsEnabled = false;
                    this.btn_next.IsEnabled = false;
                    this.btn_next.Content = NPResourceUtilities.GetUIString("IDS_TOOL_TIP_NEXT");
                    // On the done step the only action left is closing, so Cancel is relabelled
                    // and re-enabled while Back and Next stay off.
                    this.btn_cancel.Content = NPResourceUtilities.GetUIString("tol_close");
                    this.btn_cancel.IsEnabled = true;
                    return;
                #endregion
            }

            // For the steps that reach this point, Next is turned off when the selection is the
            // last tab.
            if (tabCtrl.SelectedIndex == tabCtrl.Items.Count - 1)
            {
                this.btn_next.IsEnabled = false;
            }
        }

        private void OnPaymentComboSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Shows only the detail panel for the chosen tender type, pickup, invoice or credit
            // card, and collapses the other two. Any other tender type leaves all three panels as
            // they were.
            if (_xpController.PaymentTab.Data.SelectedTenderType == ENPTenderType.Pickup)
            {
                service_addrr_detail.Visibility = Visibility.Visible;

                invoice_detail.Visibility = Visibility.Collapsed;
                credit_card_detail.Visibility = Visibility.Collapsed;
            }
            if (_xpController.PaymentTab.Data.SelectedTenderType == ENPTenderType.Invoice)
            {
                invoice_detail.Visibility = Visibility.Visible;

                service_addrr_detail.Visibility = Visibility.Collapsed;
                credit_card_detail.Visibility = Visibility.Collapsed;
            }
            if (_xpController.PaymentTab.Data.SelectedTenderType == ENPTenderType.CreditCard)
            {
                credit_card_detail.Visibility = Visibility.Visible;

                service_addrr_detail.Visibility = Visibility.Collapsed;
                invoice_detail.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checkout process thread
        /// </summary>
        private void ProcessOrder()
        {
            // The wait cursor stays until BackgroundWorkerCompleted clears it.
            Mouse.OverrideCursor = Cursors.Wait;
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.DoWork += backgroundWorker1_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerCompleted;
            // The worker is given an empty argument array, and DoWork takes everything it needs
            // from the controller instead.
            Object[] data = new Object[]{
            };
            // Starts the checkout on a worker thread and returns at once, so the UI stays
            // responsive during the order call.
            backgroundWorker.RunWorkerAsync(data);
        }

        /// <summary>
        /// Checkout finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when checkout finishes. Because the worker was started from the UI thread, this
            // handler runs on the UI thread and may touch controls. Any exception thrown while
            // reporting is caught and dropped.
            try
            {
                Mouse.OverrideCursor = null;
                // The order has been processed at this point, so it can no longer be cancelled.
                this.btn_cancelorder.IsEnabled = false;

                // A failure thrown in DoWork arrives here as e.Error and is shown to the user.
                if (e.Error != null)
                {
                    NPMessageBox.Show(this, e.Error.Message,
                        NPResourceUtilities.GetUIString("IDS_OP_NOKIA_EXPRESSPRINT"),
                        ENPMessageBoxIcon.IconExclamation);
                }

                if (_xpController.LastServerResponse != null)
                {
                    // A server message is shown with no icon if the response succeeded and with a
                    // warning icon if it did not.
                    if (_xpController.LastServerResponse.MessageToUser != "")
                    {
                        NPMessageBox.Show(this, _xpController.LastServerResponse.MessageToUser,
                            NPResourceUtilities.GetUIString("IDS_OP_NOKIA_EXPRESSPRINT"),
                            _xpController.LastServerResponse.Success
                                ? ENPMessageBoxIcon.IconNone
                                : ENPMessageBoxIcon.IconExclamation);
                    }
                    // if error is 602 - show credit card payment page
                    if (_xpController.LastServerResponse.ResponseCode == 602)
                    {
                        // Switching to the payment tab runs OnTabSelectionChanged again, which
                        // sets up the payment buttons for another attempt.
                        this.tab_control.SelectedIndex = XpressPrintWindow.TabPayment;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on a worker thread. An exception is passed on, so the completion handler
                // sees it through e.Error.
                _xpController.ProcessOrder();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region expand button
        /// <summary>
        /// handles TermsAndConditions button inside tacService Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTermsAndConditions(object sender, RoutedEventArgs e)
        {
            // Shows the terms of the currently selected provider in a dialog. Without a selected
            // provider nothing happens.
            ServiceProvider provider = _xpController.OnlinePrintingController.SelectedProvider;
            if (provider != null)
            {
                NPRichMessageBox.Show(provider.TacMessage, provider.TacTitle);
            }
        }

        /// <summary>
        /// handles view log button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewLog(object sender, RoutedEventArgs e)
        {
            XpressPrintLogDlg dialog = new XpressPrintLogDlg();
            // The log dialog opens only when there are previous orders. Otherwise the user gets a
            // message instead.
            if (dialog.HasPreviousOrders())
            {
                dialog.ShowDialog();
            }
            else
            {
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_OP_NO_PREVIOUS_ORDERS"),
                    NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// handles change password button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasswordChange(object sender, RoutedEventArgs e)
        {
            ServiceProvider provider = _xpController.Order.ProviderTab.ServiceProviderManager.GetSelectedServiceProvider();
            if (provider != null)
            {
                try
                {
                    Uri passwordChangeUri;
                    // The provider's password-change address is opened only if it parses as an
                    // absolute http or https URI. Anything else is ignored.
                    if (Uri.TryCreate(provider.PasswordChange, UriKind.Absolute, out passwordChangeUri) &&
                        (passwordChangeUri.Scheme == Uri.UriSchemeHttp || passwordChangeUri.Scheme == Uri.UriSchemeHttps))
                    {
                        // Launches the address with the shell, and any failure to start it is
                        // swallowed by the empty catch.
                        System.Diagnostics.Process.Start(passwordChangeUri.AbsoluteUri);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// control visual of password button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedProviderChanged(object sender, RoutedEventArgs e)
        {
            ServiceProvider provider = _xpController.Order.ProviderTab.ServiceProviderManager.GetSelectedServiceProvider();
            // The change-password button is shown only when the selected provider has a non-empty
            // password-change address. Hidden rather than Collapsed keeps its layout space
            // reserved.
            if (provider != null && provider.PasswordChange != "")
            {
                btnChangePasswd.Visibility = Visibility.Visible;
            }
            else
            {
                btnChangePasswd.Visibility = Visibility.Hidden;
            }
        }

        #region password box bindings
        /// <summary>
        /// Show pass word when the password box is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasswordBoxLoaded(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be data-bound, so the
            // box's Tag carries its AddressItem and this handler copies the stored value in when
            // the box loads.
            PasswordBox box = sender as PasswordBox;
            if (box != null && box.Tag != null &&
                box.Tag is AddressItem && (box.Tag as AddressItem).Secret == "1")
            {
                box.Password = (box.Tag as AddressItem).UserValue;
                // The context menu is removed from secret fields.
                box.ContextMenu = null;
            }
        }

        /// <summary>
        /// Update the address item when the password is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The reverse direction of the load handler: each change to the password is written
            // back to the AddressItem, but only for items whose Secret flag is "1".
            PasswordBox box = sender as PasswordBox;
            if (box != null && box.Tag != null &&
                box.Tag is AddressItem && (box.Tag as AddressItem).Secret == "1")
            {
                (box.Tag as AddressItem).UserValue = box.Password;
            }
        }

        #endregion

        private void SelectionChangedMyImagesList(object sender, SelectionChangedEventArgs e)
        {
            // Only the first removed and first added entries are type-checked before the loops
            // below cast every entry to XPressPrintObject.
            if (e.RemovedItems.Count > 0 &&
                !(e.RemovedItems[0] is XPressPrintObject))
            {
                return;
            }
            if (e.AddedItems.Count > 0 &&
                !(e.AddedItems[0] is XPressPrintObject))
            {
                return;
            }

            // Mirrors the list's selection onto each print object's IsSelected flag, clearing it
            // on objects that were deselected and setting it on newly selected ones.
            foreach (XPressPrintObject item in e.RemovedItems)
            {
                item.IsSelected = false;
            }
            foreach (XPressPrintObject item in e.AddedItems)
            {
                item.IsSelected = true;
            }
        }

        #endregion

        /// <summary>
        /// Exposes the paper type column of the images grid to code outside the window.
        /// </summary>
        public GridViewColumn ColumnPaperType
        {
            get { return m_gvcPaperType; }
        }

        /// <summary>
        /// Exposes the print sizes column in the same way as the paper type column.
        /// </summary>
        public GridViewColumn ColumnPrintSizes
        {
            get { return m_gvcPrintSizes; }
        }
    }
}
