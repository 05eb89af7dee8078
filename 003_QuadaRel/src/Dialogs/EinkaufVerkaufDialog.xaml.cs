/*
 * Lets the user create a booking or edit an existing one in a dialog. The constructor loads
 * members, suppliers, accounts and articles once and fills the controls from a booking when one is
 * passed. It also wires four AutoSuggestBoxes that filter those lists as the user types and store
 * the chosen entry in the selected fields. Choosing an article or changing the quantity recomputes
 * the gross and net totals from the article's price and VAT rate. The primary button validates the
 * inputs in a fixed order, updates or inserts the booking through the bookings service, and then
 * refreshes the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static LightInject.ServiceFactoryExtensions;
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using static QuadaRel.Core.Helpers.IoC_Manager;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;


namespace QuadaRel.Dialogs
{
    public sealed partial class EinkaufVerkaufDialog : ContentDialog
    {
        /// <summary>
        /// The services are resolved from the container when the dialog object is created, before
        /// the constructor body runs.
        /// </summary>
        private ISupplierService supplierService = ServiceContainer.GetInstance<ISupplierService>();
        private IMemberService memberService = ServiceContainer.GetInstance<IMemberService>();
        private IAccountService accountService = ServiceContainer.GetInstance<IAccountService>();
        private IArtikelService articleService = ServiceContainer.GetInstance<IArtikelService>();
        private IBookingsService bookingsService = ServiceContainer.GetInstance<IBookingsService>();
        private ITaxService taxService = ServiceContainer.GetInstance<ITaxService>();
        private BookingsViewModel _bookingsViewModel;
        private BookingModel _bookingModel;
        /// <summary>
        /// The current selections are set by the constructor from the edited booking or by the
        /// SuggestionChosen handlers, and read by Calculations and the save handler. Typing alone
        /// never changes them, so a previous choice stays until another suggestion is picked.
        /// </summary>
        private MemberModel selectedMember;
        /// <summary>
        /// The full lists are loaded once. Each TextChanged filter starts from these rather than
        /// from the box's current ItemsSource, so shortening the search text brings entries back.
        /// </summary>
        private IEnumerable<MemberModel> members;
        private SupplierModel selectedSupplier;
        private IEnumerable<SupplierModel> suppliers;
        private AccountModel selectedaccount;
        private IEnumerable<AccountModel> account;
        
        private ArtikelModel selectedart;
        private IEnumerable<ArtikelModel> articles;

        /// <summary>
        /// A null bookingModel means a new booking. Otherwise the booking's values fill the
        /// controls, and the same object is changed and passed to UpdateBooking on save.
        /// </summary>
        public EinkaufVerkaufDialog(BookingsViewModel bookingsViewModel, BookingModel bookingModel = null)
        {
            InitializeComponent();
            _bookingsViewModel = bookingsViewModel;
            _bookingModel = bookingModel;
            //Verstecken der EV ComboBox und TB
            tb_EV.Visibility = Visibility.Collapsed;
            cb_EV.Visibility = Visibility.Collapsed;
            PrimaryButtonText = "Ändern";
            
            // Result blocks until each load finishes, so all four lists are complete before the
            // selections are looked up below.
            members = memberService.GetAllMembersAsync().Result;
            suppliers = supplierService.GetAllSuppliersAsync().Result;
            account = accountService.GetAllAccountsAsync().Result;
            articles = articleService.GetAllArtikelAsync().Result;

            //Werte setzen
            if (bookingModel != null)
            {
                
                // A stored id that is no longer in the loaded list leaves that selection empty, so
                // the booking still opens and the entry can be chosen again.
                if (bookingModel.Article.HasValue)
                    selectedart = articles.FirstOrDefault(a => a.ArtikelID == bookingModel.Article);
                if (bookingModel.Member.HasValue)
                    selectedMember = members.FirstOrDefault(m => m.MemberID == bookingModel.Member);
                if (bookingModel.Vendor.HasValue)
                    selectedSupplier = suppliers.FirstOrDefault(s => s.ID == bookingModel.Vendor);
                if (bookingModel.CreditAccount != null)
                    selectedaccount = account.FirstOrDefault(acc => acc.Account == bookingModel.CreditAccount);

                dp_Beleg.Date = Convert.ToDateTime(bookingModel.DocumentDate);
                dp_Trans.Date = Convert.ToDateTime(bookingModel.TransactionDate);

                if (selectedMember != null)
                    selectedMember.MemberID = (ulong) bookingModel.Member; // Safe! will never be null because of 'if' condition above!
                if (selectedart != null)
                    selectedart.ArtikelID = (ulong) bookingModel.Article; // Safe! will never be null because of 'if' condition above!
                
                nb_Qty.Value = bookingModel.Quantity;
                if (selectedSupplier != null)
                    selectedSupplier.ID = (ulong) bookingModel.Vendor; // Safe! will never be null because of 'if' condition above!
                if (selectedaccount != null)
                    selectedaccount.Account = bookingModel.CreditAccount; // Safe! will never be null because of 'if' condition above!
                nb_Brutto.Value = (double) bookingModel.BrutPriceTotal;
                nb_NettoGesamt.Value = (double) bookingModel.NetPriceTotal;


                if (cb_EV != null)
                {
                    // The stored type is matched against the item texts. FindIndex returns -1 when
                    // nothing matches, which leaves no item selected, and the save handler then
                    // stops at the booking type check.
                    var comboList = cb_EV.Items.Cast<ComboBoxItem>().Select(item => item.Content.ToString()).ToList();
                    cb_EV.SelectedIndex = comboList.FindIndex(a => a.Equals(bookingModel.BookingType));
                }
                        
                if (tb_Comment.Text != null) tb_Comment.Text = bookingModel.Comment;
                
                // The keep-open option is hidden when editing, so the user can only tick it for a
                // new booking.
                cb_FensterOffen.Visibility = Visibility.Collapsed;
            }
            
            
            //Dropdownlists für Mitglieder,Lieferanten usw erstellen
            autoSuggestBoxMem.ItemsSource = members;
            // DisplayMemberPath names the property shown in the suggestion list, and
            // TextMemberPath names the one copied into the box when a suggestion is chosen. The
            // prefilled Text shows the stored entry without opening the list.
            autoSuggestBoxMem.DisplayMemberPath = "FullName";
            autoSuggestBoxMem.TextMemberPath = "FullName";
            if (selectedMember != null) autoSuggestBoxMem.Text = selectedMember.FullName;
            autoSuggestBoxMem.TextChanged += autoSuggestBoxMem_TextChanged;
            autoSuggestBoxMem.SuggestionChosen += autoSuggestBoxMem_SuggestionChosen;
            
            autoSuggestBoxVend.ItemsSource = suppliers;
            autoSuggestBoxVend.DisplayMemberPath = "Name";
            autoSuggestBoxVend.TextMemberPath = "Name";
            if (selectedSupplier != null) autoSuggestBoxVend.Text = selectedSupplier.Name;
            autoSuggestBoxVend.TextChanged += autoSuggestBoxVend_TextChanged;
            autoSuggestBoxVend.SuggestionChosen += autoSuggestBoxVend_SuggestionChosen;

            autoSuggestBoxArt.ItemsSource = articles;
            autoSuggestBoxArt.DisplayMemberPath = "Description";
            autoSuggestBoxArt.TextMemberPath = "Description";
            if(selectedart != null)autoSuggestBoxArt.Text = selectedart.Description;
            autoSuggestBoxArt.TextChanged += autoSuggestBoxArt_TextChanged;
            autoSuggestBoxArt.SuggestionChosen += autoSuggestBoxArt_SuggestionChosen;
            
            autoSuggestBoxCredit.ItemsSource = account;
            autoSuggestBoxCredit.DisplayMemberPath = "Description";
            autoSuggestBoxCredit.TextMemberPath = "Description";
            if (selectedaccount != null) autoSuggestBoxCredit.Text = selectedaccount.Description;
            autoSuggestBoxCredit.TextChanged += autoSuggestBoxCredit_TextChanged;
            autoSuggestBoxCredit.SuggestionChosen += autoSuggestBoxCredit_SuggestionChosen;
            
            
            //Title of dialog based on bookingtype
            if (_bookingModel?.BookingType == "Einkauf") Title = "Einkauf";
            if (_bookingModel?.BookingType == "Verkauf") Title = "Verkauf";
            if (_bookingModel?.BookingType == "Spezial") Title = "Spezial";
        }

        /// <summary>
        /// Gross is the unit price times the quantity, and net removes the article's VAT percentage
        /// from it. Example: price 11.90, quantity 2, MwSt 19 gives gross 23.80 and net 23.80 /
        /// 1.19 = 20.00. The method expects selectedart to be set; both of its callers ensure that.
        /// </summary>
        private void Calculations()
        {
            if (selectedMember == null)
            {
                // ShowAsync is not awaited, so the method returns at once. Resetting the quantity
                // to 0 goes through nb_Qty_ValueChanged, which stops at its zero check.
                new MessageDialog("Sie müssen ein Mitglied auswählen.", "Fehler").ShowAsync();
                nb_Qty.Value = 0;
                return;
            }
                
            // The member with the name Barkonto is charged the guest price; every other member
            // gets the member price.
            if (selectedMember.Name == "Barkonto")
            {
                nb_NettoGesamt.Value = ((double)selectedart.SellingPrice_Guests * nb_Qty.Value) / (1 + selectedart.MwSt/100d);
                nb_Brutto.Value = (double)selectedart.SellingPrice_Guests * nb_Qty.Value;
                // Only gross is rounded here. Net stays unrounded until the save handler formats
                // both with two decimals.
                nb_Brutto.Value = Math.Round(nb_Brutto.Value, 2);
                return;
            }

            nb_NettoGesamt.Value = ((double)selectedart.SellingPrice_Members * nb_Qty.Value) / (1 + selectedart.MwSt/100d);
            nb_Brutto.Value = (double)selectedart.SellingPrice_Members * nb_Qty.Value;
            nb_Brutto.Value = Math.Round(nb_Brutto.Value, 2);
        }
        
        private void nb_Qty_ValueChanged(Microsoft.UI.Xaml.Controls.NumberBox sender, Microsoft.UI.Xaml.Controls.NumberBoxValueChangedEventArgs args)
        {
            // Zero is the reset value written by this handler and by Calculations. Returning here
            // keeps those resets from showing a second message or recalculating.
            if (nb_Qty.Value == 0) return;
            // While the constructor fills in the booking the dialog is not loaded yet, so the
            // totals loaded from the booking are kept; a quantity the user changes recalculates.
            if (!IsLoaded) return;
            
            //Prevent calculations before Artikel is fully chosen
            if (selectedart == null)
            {
                // The message opens without waiting, and the quantity is cleared so no total is
                // computed without an article.
                new MessageDialog("Sie müssen ein Artikel auswählen bevor sie die Menge definieren").ShowAsync();
                nb_Qty.Value = 0;
                return;
            }
            
            Calculations();
        }

        private void autoSuggestBoxMem_SuggestionChosen(AutoSuggestBox sender,
            AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // SelectedItem comes from the list assigned as ItemsSource, so it is always a
            // MemberModel.
            selectedMember = (MemberModel) args.SelectedItem;
        }

        private void autoSuggestBoxMem_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // A match is a name containing the text or a matchcode starting with it, both compared
            // in lower case. Empty text matches every member, because Contains with an empty
            // string is true. Example: typing "mü" keeps a member named Müller.
            var asbTxt = autoSuggestBoxMem.Text.ToLower();

            var res = members.Where(m => m.FullName.ToLower().Contains(asbTxt) 
                                                  || m.Matchcode.ToLower().StartsWith(asbTxt));
            autoSuggestBoxMem.ItemsSource = res;
        }

        private void autoSuggestBoxVend_SuggestionChosen(AutoSuggestBox sender,
            AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            selectedSupplier = (SupplierModel) args.SelectedItem;
        }

        private void autoSuggestBoxVend_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // This uses the same rule as the member filter, applied to the supplier name and
            // matchcode.
            var asbTxt = autoSuggestBoxVend.Text.ToLower();

            var res = suppliers.Where(m => m.Name.ToLower().Contains(asbTxt)
                                                  || m.Matchcode.ToLower().StartsWith(asbTxt));
            autoSuggestBoxVend.ItemsSource = res;
        }
        
        private void autoSuggestBoxCredit_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            var asbTxt = autoSuggestBoxCredit.Text.ToLower();

            // Accounts are filtered by description only; there is no matchcode test.
            var res = account.Where(m => m.Description.ToLower().Contains(asbTxt));
            autoSuggestBoxCredit.ItemsSource = res;
        }

        private void autoSuggestBoxCredit_SuggestionChosen(AutoSuggestBox sender,
            AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            selectedaccount = (AccountModel) args.SelectedItem;
        }
        
        private void autoSuggestBoxArt_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // This uses the same rule as the member filter, applied to the article description and
            // matchcode.
            var asbTxt = autoSuggestBoxArt.Text.ToLower();

            var res = articles.Where(m => m.Description.ToLower().Contains(asbTxt) 
                                                  || m.Matchcode.ToLower().StartsWith(asbTxt));
            autoSuggestBoxArt.ItemsSource = res;
        }
        
        private void autoSuggestBoxArt_SuggestionChosen(AutoSuggestBox sender,
            AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            selectedart = (ArtikelModel) args.SelectedItem;
            
            //Calculations mit der Funktion Einbauen
            Calculations();
        }
        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Each check below sets args.Cancel so the dialog stays open, shows one message and
            // returns. Only the first failing check is reported.
            try
            {
                ///////////////////////////////////
                //Validation check for the inputs//
                ///////////////////////////////////
                if (dp_Trans.Date.Year < 1900)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Transaktionsdatum darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                if (dp_Beleg.Date.Year < 1900)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Belegdatum darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                // Only the document date is checked against the future, using the local current
                // time; the transaction date may lie ahead.
                if (dp_Beleg.Date > DateTime.Now)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Beleg-Datum ist in der Zukunft.", "Fehler").ShowAsync();
                    return;
                }
                
                if (cb_EV.SelectedItem == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen einen Buchungstyp auswählen.", "Fehler").ShowAsync();
                    return;
                }

                // Member, article and supplier are required for a new booking, which needs all
                // three, and when the stored booking type is "Verkauf".
                if (_bookingModel == null || _bookingModel.BookingType == "Verkauf")
                {
                    if (selectedMember == null)
                    {
                        args.Cancel = true;
                        new MessageDialog("Sie müssen ein Mitglied auswählen.", "Fehler").ShowAsync();
                        return;
                    }
                }

                if (_bookingModel == null || _bookingModel.BookingType == "Verkauf")
                {
                    if (selectedart == null)
                    {
                        args.Cancel = true;
                        new MessageDialog("Sie müssen ein Artikel auswählen.", "Fehler").ShowAsync();
                        return;
                    }
                }

                if (_bookingModel == null || _bookingModel.BookingType == "Verkauf")
                {
                    if (selectedSupplier == null)
                    {
                        args.Cancel = true;
                        new MessageDialog("Sie müssen einen Lieferanten auswählen.", "Fehler").ShowAsync();
                        return;
                    }
                }

                // The credit account is required for every booking type, unlike the three checks
                // above.
                if (selectedaccount == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Habenkonto darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                // Only exactly zero is rejected here, so any other value passes.
                if (nb_Brutto.Value == 0)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Bruttopreis gesamt darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                if (nb_NettoGesamt.Value == 0)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Nettopreis gesamt darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                
                //Zieht alle ausgewählten elemente aus den "Autovervollständigungsfeldern"
                if (_bookingModel != null)
                {
                    // Existing booking
                    _bookingModel.TransactionDate = Convert.ToDateTime(dp_Trans.Date.DateTime);
                    _bookingModel.DocumentDate = Convert.ToDateTime(dp_Beleg.Date.DateTime);
                    // An entry that is not selected is written as null, clearing the stored id.
                    // The debit account is only overwritten when a member is chosen; otherwise the
                    // stored one stays.
                    if (selectedart != null) _bookingModel.Article = selectedart.ArtikelID;
                    else _bookingModel.Article = null;
                    if (selectedMember != null) _bookingModel.Member = selectedMember.MemberID;
                    else _bookingModel.Member = null;
                    if (selectedMember != null) _bookingModel.DebitAccount = selectedMember.VereinsfliegerAcct;
                    if (selectedSupplier != null) _bookingModel.Vendor = selectedSupplier.ID;
                    else _bookingModel.Vendor = null;
                    // The cast truncates toward zero, so 2.7 is stored as 2.
                    _bookingModel.Quantity = (int) nb_Qty.Value;
                    _bookingModel.CreditAccount = selectedaccount.Account;
                    // Formatting with "0.00" and converting back rounds to two decimals, for
                    // example 23.8049 becomes 23.80. Both steps use the current culture, so the
                    // separator round-trips.
                    _bookingModel.BrutPriceTotal = Convert.ToDecimal(nb_Brutto.Value.ToString("0.00"));
                    _bookingModel.NetPriceTotal = Convert.ToDecimal(nb_NettoGesamt.Value.ToString("0.00"));
                    _bookingModel.BookingType = ((ComboBoxItem) cb_EV.SelectedItem).Content.ToString();
                    _bookingModel.Comment = tb_Comment.Text;
                    bookingsService.UpdateBooking(_bookingModel);
                }
                else
                {
                    // New booking
                    BookingModel createBooking = new BookingModel(
                        0,
                        Convert.ToDateTime(dp_Trans.Date.DateTime),
                        Convert.ToDateTime(dp_Beleg.Date.DateTime),
                        selectedart.ArtikelID,
                        selectedart.Description,
                        default,
                        ((ComboBoxItem) cb_EV.SelectedItem).Content.ToString(),
                        selectedMember.MemberID,
                        selectedMember.FullName,
                        selectedSupplier.ID,
                        selectedMember.VereinsfliegerAcct,
                        selectedaccount.Account,
                        default,
                        Convert.ToDecimal(nb_NettoGesamt.Value.ToString("0.00")),
                        Convert.ToDecimal(nb_Brutto.Value.ToString("0.00")),
                        taxService.GetHighTax().Result.Value, // Computing TaxRate should not occur in UI
                        (int) nb_Qty.Value,
                        tb_Comment.Text,
                        selectedSupplier.Name,
                        default,
                        default,
                        default
                        );
                    // The arguments above dereference the selected member, article and supplier.
                    // The checks at the top guarantee all three for a new booking. The id is
                    // passed as 0, and the tax rate is read synchronously from the tax service's
                    // high rate.
                    bookingsService.NewBooking(createBooking);
                }
                
                // LoadDataAsync is not awaited, so the list refresh runs while the handler
                // finishes.
                _bookingsViewModel.LoadDataAsync();
                if (cb_FensterOffen.IsChecked.GetValueOrDefault())
                {
                    // Keep-open mode cancels the close after a successful save and resets only the
                    // document date, type, totals, comment and quantity. The transaction date and
                    // the four selections stay for the next entry. The quantity is reset last, and
                    // its handler stops at the zero check.
                    args.Cancel = true;
            
                    dp_Beleg.Date = DateTime.Now;
                    cb_EV.SelectedItem = null;
                    nb_NettoGesamt.Value = 0;
                    nb_Brutto.Value = 0;
                    tb_Comment.Text = string.Empty;
                    nb_Qty.Value = 0;
                }
            }
            catch (Exception ex)
            {
                // The dialog stays open after the message, so the entered data is not lost.
                args.Cancel = true;
                // The message shows the whole exception text, including its stack trace.
                _ = new MessageDialog($"Fehler beim erstellen der Buchung: {ex}", "Fehler").ShowAsync();
            }
        }

        /// <summary>
        /// Cancel is not set, so the dialog closes and nothing is saved.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Buchung wird nicht gemacht. Dialog wird einfach geschlossen.
            // Close dialog without updating booking
        }

        private void autoSuggestBoxMem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening the list on focus shows the box's current ItemsSource, which is the full
            // list or the last filter result.
            autoSuggestBoxMem.IsSuggestionListOpen = true;
        }

        private void autoSuggestBoxArt_GotFocus(object sender, RoutedEventArgs e)
        {
            autoSuggestBoxArt.IsSuggestionListOpen = true;
        }

        private void autoSuggestBoxVend_GotFocus(object sender, RoutedEventArgs e)
        {
            autoSuggestBoxVend.IsSuggestionListOpen = true;
        }

        private void autoSuggestBoxCredit_GotFocus(object sender, RoutedEventArgs e)
        {
            autoSuggestBoxCredit.IsSuggestionListOpen = true;
        }
    }
}
