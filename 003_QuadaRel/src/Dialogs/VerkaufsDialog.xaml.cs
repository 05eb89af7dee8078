/*
 * Shows a sales booking dialog that edits a passed-in booking or creates new ones. The constructor
 * gets the member, account, article and booking services from the container, loads all three lists
 * synchronously, fills the controls from an existing booking, and wires three AutoSuggestBoxes
 * that filter their list as the text changes and store the chosen item in the selected fields.
 * Choosing an article or changing the quantity runs Calculations, which fills the gross and net
 * totals from the article price. The primary button checks the selections and values, saves
 * through the booking service, reloads the view model and can keep the dialog open for another
 * sale.
 */
#pragma warning disable CA1416 // Die Plattformkompatibilität überprüfen
#pragma warning disable CA1416 // Versioning
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;
using LightInject;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;

// Die Elementvorlage "Inhaltsdialog" wird unter https://go.microsoft.com/fwlink/?LinkId=234238 dokumentiert.

namespace QuadaRel.Dialogs
{
    public sealed partial class VerkaufsDialog : ContentDialog
    {
        #region Lokale variablen
        /// <summary>
        /// Services resolved once in the constructor and used for loading the lists and for saving.
        /// </summary>
        private IMemberService memberService;
        private IAccountService accountService;
        private IArtikelService artikelService;
        private IBookingsService bookingsService;
        /// <summary>
        /// Set only by the constructor; the primary button reloads it after each save.
        /// </summary>
        private BookingsViewModel bookingViewModel;
        /// <summary>
        /// The booking being edited, or null for a new one; the keep-open path sets it to null so
        /// later saves insert.
        /// </summary>
        private BookingModel booking;

        /// <summary>
        /// Current picks from the three suggestion boxes; SuggestionChosen sets them, and the save
        /// checks each for null.
        /// </summary>
        private MemberModel selectedMember;
        private IEnumerable<MemberModel> members;
        private ArtikelModel selectedArtikel;
        private IEnumerable<ArtikelModel> artikels;
        private AccountModel selectedAccount;
        private IEnumerable<AccountModel> accountList;
        /// <summary>
        /// A false value makes the matching ValueChanged handler skip one change and reset the flag
        /// to true; both start true, so the check runs from the first change.
        /// </summary>
        public bool firstRun_Brutto;
        public bool firstRun_Netto;
        #endregion

        public VerkaufsDialog(BookingsViewModel bookingsViewModel, BookingModel booking)
        {
            // Hole instanzen vom Service Container
            memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();
            accountService = IoC_Manager.ServiceContainer.GetInstance<IAccountService>();
            artikelService = IoC_Manager.ServiceContainer.GetInstance<IArtikelService>();
            bookingsService = IoC_Manager.ServiceContainer.GetInstance<IBookingsService>();
            firstRun_Brutto = true;
            firstRun_Netto = true;

            //Initialisiere XAML
            this.InitializeComponent();

            //Lade Services und ViewModels
            artikels = artikelService.GetAllArtikelAsync().Result;
            // .Result waits for each load, so the lists are filled before the edit lookups and the
            // ItemsSource bindings below use them.
            members = memberService.GetAllMembersAsync().Result;
            accountList = accountService.GetAllAccountsAsync().Result;
            // Subscribed before the edit values are set, so setting nb_Qty below already runs
            // Calculations.
            nb_Qty.ValueChanged += Nb_Qty_ValueChanged;
            bookingViewModel = bookingsViewModel;

            //Prüfe ob es sich um einen Neuen eintrag handelt oder ob eine vorhandene Buchung geändert wird
            if (booking != null)
            {
                this.PrimaryButtonText = "Ändern";
                this.booking = booking;
                // A stored ID that no longer exists in the loaded list leaves that selection empty,
                // so the booking still opens and the entry can be chosen again.
                if (booking.Article != null) selectedArtikel = artikels.FirstOrDefault(a => a.ArtikelID == booking.Article);
                if (booking.Member != null) selectedMember = members.FirstOrDefault(m => m.MemberID == booking.Member);
                // Accounts are matched on the Account field, not on an ID.
                if (booking.CreditAccount != null) selectedAccount = accountList.FirstOrDefault(a => a.Account == booking.CreditAccount);
                // The direct cast needs DocumentDate to hold a value in the booking being edited.
                dp_Beleg.Date = (DateTime)booking.DocumentDate;
                TextBlock_Comment.Text = booking.Comment;
                // This assignment can fire Nb_Qty_ValueChanged and recompute prices from the
                // article, but the next three lines then overwrite them with the stored prices, so
                // an edit opens with the saved amounts.
                nb_Qty.Value = booking.Quantity;
                nb_NettoEinzeln.Value = (double)(decimal)booking.NetSinglePrice;
                nb_NettoGesamt.Value = (double)(decimal)booking.NetPriceTotal;
                nb_Brutto.Value = (double)(decimal)booking.BrutPriceTotal;
            }

            autoSuggestBoxMem.ItemsSource = members;
            autoSuggestBoxMem.DisplayMemberPath = "FullName";
            autoSuggestBoxMem.TextMemberPath = "FullName";
            autoSuggestBoxMem.TextChanged += autoSuggestBoxVend_TextChanged;
            autoSuggestBoxMem.SuggestionChosen += autoSuggestBoxVend_SuggestionChosen;
            // Prefills the box text only; the list shown still comes from ItemsSource until the
            // text changes.
            if (selectedMember != null) autoSuggestBoxMem.Text = selectedMember.FullName;

            autoSuggestBoxArtikel.ItemsSource = artikels;
            autoSuggestBoxArtikel.DisplayMemberPath = "Description";
            autoSuggestBoxArtikel.TextMemberPath = "Description";
            autoSuggestBoxArtikel.TextChanged += autoSuggestBoxArtikel_TextChanged;
            autoSuggestBoxArtikel.SuggestionChosen += autoSuggestBoxArtikel_SuggestionChosen;
            if (selectedArtikel != null) autoSuggestBoxArtikel.Text = selectedArtikel.Description;

            autoSuggestBoxBuch.ItemsSource = accountList;
            autoSuggestBoxBuch.DisplayMemberPath = "Description";
            autoSuggestBoxBuch.TextMemberPath = "Description";
            autoSuggestBoxBuch.TextChanged += autoSuggestBoxBuch_TextChanged;
            autoSuggestBoxBuch.SuggestionChosen += autoSuggestBoxBuch_SuggestionChosen;
            if (selectedAccount != null) autoSuggestBoxBuch.Text = selectedAccount.Description;
        }

        /// <summary>
        /// Berechnet und trägt in die Textboxen Netto sowie Brutto betrag ein
        /// </summary>
        private void Calculations()
        {
            // Any exception, such as no member or article picked yet, is swallowed and leaves the
            // boxes unchanged.
            try
            {
                // Beim Barkonto gilt der Gästepreis, sonst der Mitgliederpreis
                double price = (double)selectedArtikel.SellingPrice_Members;
                // Only a member whose Name equals "Barkonto" exactly (case-sensitive) gets the
                // guest price.
                if (selectedMember.Name == "Barkonto") price = (double)selectedArtikel.SellingPrice_Guests;

                //Rechen gang
                double total = price * nb_Qty.Value;
                // Net is derived from gross by removing MwSt as a percentage; e.g. price 11.90,
                // MwSt 19, quantity 2 gives gross 23.80 and net 23.80 / 1.19 = 20.00, with a
                // single net of 10.00.
                double totalNet = (price * nb_Qty.Value) / (1 + selectedArtikel.MwSt / 100d);
                double singleNet= (price) / (1 + selectedArtikel.MwSt / 100d);
                // Math.Round with two digits uses banker's rounding, so an exact midpoint goes to
                // the even cent.
                nb_Brutto.Value = Math.Round(total, 2);
                nb_NettoGesamt.Value = Math.Round(totalNet, 2);
                nb_NettoEinzeln.Value= Math.Round(singleNet, 2);
            }
            catch (Exception) { }
        }

        #region Textboxen Filter
        /// <summary>
        /// Choosing a member does not run Calculations, so a price-tier change shows only after the
        /// next quantity or article change.
        /// </summary>
        private void Nb_Qty_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args) { Calculations(); }

        private void autoSuggestBoxArtikel_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // The as cast leaves selectedArtikel null when the chosen item is not an ArtikelModel,
            // and Calculations then keeps the old values.
            selectedArtikel = args.SelectedItem as ArtikelModel;
            Calculations();
        }

        private void autoSuggestBoxVend_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Empty text matches every member, because Contains("") is true, so clearing the box
            // brings back the full list.
            var asbTxt = autoSuggestBoxMem.Text.ToLower();
            // Filters on Name or a Matchcode prefix, while the box shows FullName; the query is
            // lazy and runs again whenever the box enumerates it.
            var list = members.Where(m => m.Name.ToLower().Contains(asbTxt) || m.Matchcode.ToLower().StartsWith(asbTxt));
            autoSuggestBoxMem.ItemsSource = list;
        }

        private void autoSuggestBoxVend_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // Only sets the selection; prices are not recalculated here.
            selectedMember = args.SelectedItem as MemberModel;
        }

        private void autoSuggestBoxArtikel_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            var asbTxt = autoSuggestBoxArtikel.Text.ToLower();

            // Description may match anywhere in the text, Matchcode only at its start.
            var list = artikels.Where(m => m.Description.ToLower().Contains(asbTxt) || m.Matchcode.ToLower().StartsWith(asbTxt));

            autoSuggestBoxArtikel.ItemsSource = list;
        }

        private void autoSuggestBoxBuch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            var asbTxt = autoSuggestBoxBuch.Text.ToLower();
            // The account number is compared as text, so typing part of a number finds it.
            var list = accountList.Where(m => m.Account.ToString().Contains(asbTxt) || m.Description.ToLower().Contains(asbTxt));
            autoSuggestBoxBuch.ItemsSource = list;
        }

        private void autoSuggestBoxBuch_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // A chosen account sets the credit account used when saving.
            selectedAccount = args.SelectedItem as AccountModel;
        }

        #endregion

        #region Inhaltsdialog Klick handler

        /// <summary>
        /// This validates the input, then updates or inserts the booking. Errors from saving are
        /// shown with the full exception text, and the dialog stays open.
        /// </summary>
        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Each check below sets args.Cancel so the dialog stays open, shows an error without
            // awaiting it, and returns before anything is saved.
            try
            {
                // A year before 1900 counts as no document date entered.
                if (dp_Beleg.Date.Year < 1900)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Belegdatum darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                if (selectedMember == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen einen Mitglied auswählen.", "Fehler").ShowAsync();
                    return;
                }
                if (selectedArtikel == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen einen Artikel angeben.", "Fehler").ShowAsync();
                    return;
                }
                // Only zero is rejected, so a negative quantity gets through.
                if (nb_Qty.Value == 0)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen eine Menge angeben.", "Fehler").ShowAsync();
                    return;
                }
                if (selectedAccount == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Buchungsunterart darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                // Gross and total net are both checked, but the single net price is not.
                if (nb_Brutto.Value == 0)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen einen Preis angeben.", "Fehler").ShowAsync();
                    return;
                }
                if (nb_NettoGesamt.Value == 0)
                {
                    args.Cancel = true;
                    new MessageDialog("Sie müssen einen Preis angeben.", "Fehler").ShowAsync();
                    return;
                }
                //Prüfe ob es sich um einen neuen Eintrag oder eine Änderung an einem bestehenden Eintrag handelt
                if (booking != null)
                {
                    // The edit path changes the passed-in object itself before handing it to
                    // UpdateBooking.
                    booking.DocumentDate = dp_Beleg.Date.DateTime;
                    booking.Comment = TextBlock_Comment.Text;
                    // The cast to int drops any fraction in the quantity box.
                    booking.Quantity = (int)nb_Qty.Value;
                    // The prices are cast straight from the boxes, without the two-digit
                    // formatting used for new bookings.
                    booking.NetSinglePrice = (decimal)nb_NettoEinzeln.Value;
                    booking.NetPriceTotal = (decimal)nb_NettoGesamt.Value;
                    booking.BrutPriceTotal = (decimal)nb_Brutto.Value;
                    booking.Article = selectedArtikel.ArtikelID;
                    booking.Member = selectedMember.MemberID;
                    // The debit account always comes from the selected member, and the credit
                    // account from the chosen booking sub-type.
                    booking.DebitAccount = selectedMember.VereinsfliegerAcct;
                    booking.CreditAccount = selectedAccount.Account;
                    bookingsService.UpdateBooking(booking);
                }
                else
                {
                    // Each price is formatted to two decimals and parsed back; ToString and
                    // Convert.ToDecimal both use the current culture, so the decimal separator
                    // matches both ways.
                    BookingModel newBooking = new BookingModel(
                        0,
                        DateTime.Now,
                        Convert.ToDateTime(dp_Beleg.Date.DateTime),
                        selectedArtikel.ArtikelID,
                        selectedArtikel.Description,
                        0,
                        "Verkauf",
                        selectedMember.MemberID,
                        selectedMember.FullName,
                        null,
                        selectedMember.VereinsfliegerAcct,
                        selectedAccount.Account,
                        Convert.ToDecimal(nb_NettoEinzeln.Value.ToString("0.00")),
                        Convert.ToDecimal(nb_NettoGesamt.Value.ToString("0.00")),
                        Convert.ToDecimal(nb_Brutto.Value.ToString("0.00")),
                        selectedArtikel.MwSt,
                        (int)nb_Qty.Value,
                        TextBlock_Comment.Text
                        );
                    // The booking is also saved when the keep-open box is checked below; only the
                    // dialog's closing changes.
                    bookingsService.NewBooking(newBooking);
                }

                // Not awaited, so the reload runs on while the handler goes on to the close logic.
                bookingViewModel.LoadDataAsync();

                //ClosingFunction
                if (cb_FensterOffen.IsChecked.GetValueOrDefault())
                {
                    // With "Fenster geöffnet lassen" checked, the close is cancelled and only
                    // article, prices, comment and quantity are cleared. Member, account and date
                    // stay for the next sale, which is a new booking even after an edit.
                    args.Cancel = true;
                    // After this a later save goes down the insert path, even if the dialog was
                    // opened to edit.
                    booking = null;
                    PrimaryButtonText = "Speichern";
                    // Cleared before the quantity reset, so the Calculations run that nb_Qty
                    // triggers fails on the null article and leaves the zeroed totals in place.
                    selectedArtikel = null;
                    autoSuggestBoxArtikel.Text = string.Empty;
                    nb_NettoGesamt.Value = 0;
                    nb_Brutto.Value = 0;
                    TextBlock_Comment.Text = string.Empty;
                    // The single net price box is not reset and keeps its last value.
                    nb_Qty.Value = 1;
                }

            }
            catch (Exception ex)
            {
                // Any failure in building or saving keeps the dialog open and shows the full
                // exception text, stack trace included.
                args.Cancel = true;
                MessageDialog msg = new MessageDialog(string.Format("Fehler beim erstellen oder ändern der Buchung: {0}", ex), "Fehler");
                msg.ShowAsync();
                return;
            }
        }

        /// <summary>
        /// Leaves args untouched, so the secondary button closes the dialog without saving.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
        }
        #endregion

        /// <summary>
        /// Prüft ob vor der Eingabe des Netto Preises zuerst der Artikel angegeben wurde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void nb_NettoGesamt_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // With the flag true this returns nothing early; a false flag lets one change through
            // unchecked and then resets itself.
            if (firstRun_Netto == false) { firstRun_Netto = true; return; }
            // The warning only appears while quantity is 0 and no article is chosen; the entered
            // value is then set back to 0.
            if (nb_Qty.Value == 0)
            {
                if (selectedArtikel == null)
                {
                    new MessageDialog("Sie müssen ein Artikel auswählen bevor sie die den Nettopreis eintragen").ShowAsync();
                    nb_NettoGesamt.Value = 0;
                    return;
                };
            }
        }

        /// <summary>
        /// Prüft ob vor der Eingabe des Brutto Preises zuerst der Artikel angegeben wurde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void nb_Brutto_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // Works like the net handler: a false flag skips one change and sets itself back to
            // true.
            if (firstRun_Brutto == false) { firstRun_Brutto = true; return; }
            // The reset to 0 raises ValueChanged again when the value was not 0, and the same
            // checks run a second time.
            if (nb_Qty.Value == 0)
            {
                if (selectedArtikel == null)
                {
                    new MessageDialog("Sie müssen ein Artikel auswählen bevor sie die den Bruttopreis eintragen").ShowAsync();
                    nb_Brutto.Value = 0;
                    return;
                };
            }
        }

        /// <summary>
        /// Zeigt die Auswahl des Artikels wenn das Textfeld den Fokus erhält
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoSuggestBoxArtikel_GotFocus(object sender, Windows.UI.Xaml.RoutedEventArgs e) { autoSuggestBoxArtikel.IsSuggestionListOpen = true; }

        /// <summary>
        /// Zeigt die Auswahl des Verkäufers wenn das Textfeld den Fokus erhält
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoSuggestBoxMem_GotFocus(object sender, Windows.UI.Xaml.RoutedEventArgs e) { autoSuggestBoxMem.IsSuggestionListOpen = true; }

        /// <summary>
        /// Zeigt die Auswahl der Buchungsunterart wenn das Textfeld den Fokus erhält
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoSuggestBoxBuch_GotFocus(object sender, Windows.UI.Xaml.RoutedEventArgs e) { autoSuggestBoxBuch.IsSuggestionListOpen = true; }
    }
}
