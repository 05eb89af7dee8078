/*
 * Lets the user enter or edit a purchase that is split into a low-tax booking and a high-tax
 * booking. They share one member, account, document date and comment. The constructor loads
 * members, accounts and tax rates from services resolved through the container and fills the
 * controls from any bookings passed in. The suggestion boxes filter the loaded lists as the user
 * types, and choosing a suggestion stores the selected member or account. Typing a gross amount
 * fills in the matching net amount. The primary button checks the input, then either updates the
 * bookings passed in or creates one or two new ones, and finally reloads the bookings view model.
 */
using QuadaRel.Core;
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using LightInject;
using QuadaRel.ViewModels;
using System.Windows;

namespace QuadaRel.Dialogs
{
    public sealed partial class EinkaufsDialog : ContentDialog
    {
        /// <summary>
        /// Resolved once in the constructor and used by every handler below.
        /// </summary>
        IMemberService memberService;
        IAccountService accountService;
        IBookingsService bookingsService;
        ITaxService taxService;
        /// <summary>
        /// Its bookings list is reloaded after each successful save.
        /// </summary>
        BookingsViewModel bookingsViewModel;

        /// <summary>
        /// The low-tax part of the purchase being edited, or null. Together with booking19 it
        /// decides whether saving updates existing bookings or creates new ones. Both are cleared
        /// when the dialog stays open after a save.
        /// </summary>
        BookingModel booking7;
        /// <summary>
        /// The high-tax part of the purchase being edited, or null; it follows the same rules as
        /// booking7.
        /// </summary>
        BookingModel booking19;

        /// <summary>
        /// Loaded once when the dialog opens and kept as loaded; the suggestion filters search only
        /// this list.
        /// </summary>
        IEnumerable<MemberModel> members;
        /// <summary>
        /// Set here, by choosing a suggestion, and for the account also by the keep-open reset.
        /// Typing alone never changes it, so text that matches nothing keeps the earlier choice.
        /// </summary>
        MemberModel selectedMember;

        IEnumerable<AccountModel> accounts;
        AccountModel selectedAccount;

        /// <summary>
        /// Pass null for both bookings to record a new purchase, or pass either or both to edit.
        /// When both are given, member, account, date and comment are read from booking7 first and
        /// then overwritten by booking19.
        /// </summary>
        public EinkaufsDialog(BookingsViewModel bookingsViewModel, BookingModel booking7, BookingModel booking19)
        {
            memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();
            accountService = IoC_Manager.ServiceContainer.GetInstance<IAccountService>();
            bookingsService = IoC_Manager.ServiceContainer.GetInstance<IBookingsService>();
            taxService = IoC_Manager.ServiceContainer.GetInstance<ITaxService>();

            InitializeComponent();

            // Waits synchronously so both lists are ready before the selections and suggestion
            // sources below use them.
            accounts = accountService.GetAllAccountsAsync().Result;
            members = memberService.GetAllMembersAsync().Result;

            this.bookingsViewModel = bookingsViewModel;

            this.booking7 = booking7;
            // The labels hold placeholders that are replaced with the current rates, so the text
            // always shows the rate used in the calculations. The rate is fetched again for each
            // label.
            tb_Brutto19.Text = tb_Brutto19.Text.Replace("{HIGH_TAX}", taxService.GetHighTax().Result.Value.ToString());
            tb_Brutto7.Text = tb_Brutto7.Text.Replace("{LOW_TAX}", taxService.GetLowTax().Result.Value.ToString());

            tb_Netto19.Text = tb_Netto19.Text.Replace("{HIGH_TAX}", taxService.GetHighTax().Result.Value.ToString());
            tb_Netto7.Text = tb_Netto7.Text.Replace("{LOW_TAX}", taxService.GetLowTax().Result.Value.ToString());

            // Giving an existing booking switches the primary button to edit wording; the
            // keep-open reset switches it back.
            if (booking7 != null)
            {
                PrimaryButtonText = "Ändern";
                this.booking7 = booking7;
                // A stored member or account that is no longer in the loaded list leaves that
                // selection empty, so the booking still opens and it can be chosen again.
                if (booking7.Member is not null)
                    selectedMember = members.FirstOrDefault(m => m.MemberID == booking7.Member);

                if (booking7.CreditAccount is not null)
                {
                    selectedAccount = accounts.FirstOrDefault(a => a.Account == booking7.CreditAccount);
                }

                // DocumentDate is read through Value, so an edited booking is expected to carry a
                // document date.
                dp_Beleg.Date = booking7.DocumentDate.Value;

                tb_Comment.Text = booking7.Comment;

                // The stored decimal amounts are converted to double because NumberBox works with
                // doubles.
                nb_Netto7.Value = (double)booking7.NetPriceTotal;
                nb_Brutto7.Value = (double)booking7.BrutPriceTotal;
            }

            if (booking19 != null)
            {
                PrimaryButtonText = "Ändern";
                this.booking19 = booking19;
                if (booking19.Member != null)
                    selectedMember = members.FirstOrDefault(m => m.MemberID == booking19.Member);

                if (booking19.CreditAccount != null)
                {
                    selectedAccount = accounts.FirstOrDefault(a => a.Account == booking19.CreditAccount);
                }

                dp_Beleg.Date = booking19.DocumentDate.Value;

                tb_Comment.Text = booking19.Comment;

                nb_Netto19.Value = (double)booking19.NetPriceTotal;
                nb_Brutto19.Value = (double)booking19.BrutPriceTotal;
            }

            // Both boxes start with the full list. FullName is shown in the list and written into
            // the box when a member is chosen.
            autoSuggestBox1.ItemsSource = members;
            autoSuggestBox1.DisplayMemberPath = "FullName";
            autoSuggestBox1.TextMemberPath = "FullName";

            // The handler is attached before Text is set below, so setting a preselected name also
            // runs the filter.
            autoSuggestBox1.TextChanged += AutoSuggestBox1_TextChanged;
            autoSuggestBox1.SuggestionChosen += AutoSuggestBox1_SuggestionChosen;

            if (selectedMember is not null)
                autoSuggestBox1.Text = selectedMember.FullName;

            autoSuggestBuch.ItemsSource = accounts;
            autoSuggestBuch.DisplayMemberPath = "Description";
            autoSuggestBuch.TextMemberPath = "Description";

            autoSuggestBuch.TextChanged += autoSuggestBuch_TextChanged;
            autoSuggestBuch.SuggestionChosen += autoSuggestBuch_SuggestionChosen;

            if (selectedAccount is not null)
                autoSuggestBuch.Text = selectedAccount.Description;
        }


        /// <summary>
        /// Works out net from gross for both rates as gross divided by one plus the rate in
        /// percent, rounded to cents. For example, a high rate of 19 gives a divisor of 1.19, so a
        /// gross of 119 becomes a net of 100.00.
        /// </summary>
        private void Calculations()
        {
            double? taxH = taxService.GetHighTax().Result.Value;
            double? divH = 1.0 + (taxH / 100);
            // Example: a gross of 59.99 at 19 gives 59.99 / 1.19 = 50.411…, which is rounded to
            // 50.41.
            nb_Netto19.Value = Math.Round(nb_Brutto19.Value / (double)divH, 2);

            double tax = taxService.GetLowTax().Result.Value;
            double div= 1.0 + (tax / 100);
            nb_Netto7.Value = Math.Round(nb_Brutto7.Value / (double)div, 2);
        }

        private void nb_Brutto19_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // An empty box holds NaN, which passes this check and produces a NaN, and so empty,
            // net. A gross of exactly 0 leaves the net value as it was.
            if (nb_Brutto19.Value != 0)
            {
                double? taxH = taxService.GetHighTax().Result.Value;
                double? divH = 1.0 + (taxH / 100);
                nb_Netto19.Value = Math.Round(nb_Brutto19.Value / (double)divH, 2);
            }
        }

        /// <summary>
        /// With a low rate of 7, a gross of 10.70 becomes 10.70 / 1.07 = 10.00. A gross of 0 sets
        /// the net to 0, and an empty gross again gives an empty net.
        /// </summary>
        private void nb_Brutto7_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (nb_Brutto7.Value != 0)
            {
                double? tax = taxService.GetLowTax().Result.Value;
                double? div = 1.0 + (tax / 100);
                nb_Netto7.Value = Math.Round(nb_Brutto7.Value / (double)div, 2);

            }
            else
                nb_Netto7.Value = 0;
        }

        private void AutoSuggestBox1_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // The boxes are bound to the member and account lists, so the selected item is always
            // one of those models.
            selectedMember = (MemberModel)args.SelectedItem;
        }

        private void AutoSuggestBox1_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Both sides are lowered, so the match ignores case. Empty text matches every member,
            // because Contains with an empty string is true.
            string asbTxt = autoSuggestBox1.Text.ToLower();

            // A member matches when the text appears anywhere in the full name or starts the
            // matchcode. The query is lazy and runs when the box enumerates it.
            var filteredItems = members.Where(m => m.FullName.ToLower().Contains(asbTxt) || m.Matchcode.ToLower().StartsWith(asbTxt));

            autoSuggestBox1.ItemsSource = filteredItems;
        }

        private void autoSuggestBuch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            string asbTxt = autoSuggestBuch.Text.ToLower();
            // Accounts are matched only by text anywhere in the description, ignoring case.
            autoSuggestBuch.ItemsSource = accounts.Where(m => m.Description.ToLower().Contains(asbTxt));
        }

        private void autoSuggestBuch_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            selectedAccount = (AccountModel)args.SelectedItem;
        }

        /// <summary>
        /// Checks run in a fixed order: date, member, account, amounts. The first that fails
        /// cancels the close, shows a message without waiting for it and stops, so nothing is
        /// written.
        /// </summary>
        private async void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

            try
            {
                // An empty NumberBox holds NaN: an amount left empty counts as 0.
                foreach (NumberBox numberBox in new[] { nb_Brutto19, nb_Brutto7, nb_Netto19, nb_Netto7 })
                {
                    if (double.IsNaN(numberBox.Value))
                        numberBox.Value = 0;
                }

                // A year before 1900 is taken to mean that no document date was chosen.
                if (dp_Beleg.Date.Year < 1900)
                {
                    args.Cancel = true;
                    MessageDialog messageDialog = new MessageDialog("Das Feld Beleg-Datum darf nicht leer sein.", "Fehler");
                    _ = messageDialog.ShowAsync();
                    return;
                }
                if (selectedMember == null)
                {
                    args.Cancel = true;
                    MessageDialog messageDialog = new MessageDialog("Das Feld Mitglied darf nicht leer sein.", "Fehler");
                    _ = messageDialog.ShowAsync();
                    return;
                }
                if (selectedAccount == null)
                {
                    args.Cancel = true;
                    MessageDialog messageDialog = new MessageDialog("Das Feld Buchungsunterart darf nicht leer sein.", "Fehler");
                    _ = messageDialog.ShowAsync();
                    return;
                }
                // After the NaN step above, an empty box counts as 0, so at least one gross amount
                // is required. The create path below therefore always writes at least one booking.
                if (nb_Brutto19.Value == 0 && nb_Brutto7.Value == 0)
                {
                    args.Cancel = true;
                    MessageDialog messageDialog = new MessageDialog("Sie haben keine Brutto-Preise eingegeben.", "Fehler");
                    _ = messageDialog.ShowAsync();
                    return;
                }

                // Edit mode is chosen when either booking was passed in or is still set; otherwise
                // new bookings are created.
                if (booking7 != null || booking19 != null)
                {
                    if (booking7 != null)
                    {
                        // Values shared by both parts: the debit account is the member's
                        // VereinsfliegerAcct and the credit account is the chosen account.
                        booking7.Member = selectedMember.MemberID;
                        booking7.DebitAccount = selectedMember.VereinsfliegerAcct;
                        booking7.CreditAccount = selectedAccount.Account;
                        booking7.DocumentDate = dp_Beleg.Date.DateTime;
                        booking7.Comment = tb_Comment.Text;
                        // In edit mode each booking passed in is updated even if its gross is now
                        // 0. A gross entered for the other rate is not saved, because no booking
                        // is created for it here.
                        booking7.NetPriceTotal = (decimal)nb_Netto7.Value;
                        booking7.BrutPriceTotal = (decimal)nb_Brutto7.Value;

                        bookingsService.UpdateBooking(booking7);
                    }
                    if (booking19 != null)
                    {
                        booking19.Member = selectedMember.MemberID;
                        booking19.DebitAccount = selectedMember.VereinsfliegerAcct;
                        booking19.CreditAccount = selectedAccount.Account;
                        booking19.DocumentDate = dp_Beleg.Date.DateTime;
                        booking19.Comment = tb_Comment.Text;
                        booking19.NetPriceTotal = (decimal)nb_Netto19.Value;
                        booking19.BrutPriceTotal = (decimal)nb_Brutto19.Value;
                        
                        bookingsService.UpdateBooking(booking19);
                    }
                }
                else
                {
                    // These locals hide the fields of the same name, and both parts are always
                    // built. Amounts are rounded to cents by formatting with "0.00" and parsing
                    // back, both in the current culture; for example, 100.004 becomes "100.00" and
                    // then 100.00. With quantity 1, the single net price equals the total.
                    BookingModel? booking19 = new BookingModel(transactionId: 0,
                                                                transactionDate: DateTime.Now,
                                                                documentDate: Convert.ToDateTime(dp_Beleg.Date.DateTime),
                                                                article: null,
                                                                itemDescription: null,
                                                                price_Member: 0,
                                                                bookingType: "Einkauf",
                                                                member: selectedMember.MemberID,
                                                                MemberName: selectedMember.FullName,
                                                                vendorId: null,
                                                                debitAccount: selectedMember.VereinsfliegerAcct,
                                                                creditAccount: selectedAccount.Account,
                                                                netSinglePrice: Convert.ToDecimal(nb_Netto19.Value.ToString("0.00")),
                                                                netPriceTotal: Convert.ToDecimal(nb_Netto19.Value.ToString("0.00")),
                                                                brutPriceTotal: Convert.ToDecimal(nb_Brutto19.Value.ToString("0.00")),
                                                                mwst: taxService.GetHighTax().Result.Value,
                                                                quantity: 1,
                                                                comment: tb_Comment.Text,
                                                                vendorName: null,
                                                                exportTime: null,
                                                                pdfExportTime: null,
                                                                relatedB: null
                                                               );

                    // The low-tax part mirrors the high-tax one, but uses the low rate and the
                    // low-tax amount boxes.
                    BookingModel? booking7 = new BookingModel(transactionId: 0, 
                                                                transactionDate: DateTime.Now,
                                                                documentDate: Convert.ToDateTime(dp_Beleg.Date.DateTime),
                                                                article: null,
                                                                itemDescription: null,
                                                                price_Member: 0,
                                                                bookingType: "Einkauf",
                                                                member: selectedMember.MemberID,
                                                                MemberName: selectedMember.FullName,
                                                                vendorId: null,
                                                                debitAccount: selectedMember.VereinsfliegerAcct,
                                                                creditAccount: selectedAccount.Account,
                                                                netSinglePrice: Convert.ToDecimal(nb_Netto7.Value.ToString("0.00")),
                                                                netPriceTotal: Convert.ToDecimal(nb_Netto7.Value.ToString("0.00")),
                                                                brutPriceTotal: Convert.ToDecimal(nb_Brutto7.Value.ToString("0.00")),
                                                                mwst: taxService.GetLowTax().Result.Value,
                                                                quantity: 1,
                                                                comment: tb_Comment.Text,
                                                                vendorName: null,
                                                                exportTime: null,
                                                                pdfExportTime: null,
                                                                relatedB: null
                                                              );

                    // Both parts are written together only when both have a gross amount. For
                    // example, gross 119 at the high rate and 10.70 at the low rate create a pair,
                    // while 119 and 0 create only the high-tax booking.
                    if (nb_Brutto7.Value != 0 && nb_Brutto19.Value != 0)
                    {
                        bookingsService.NewBookingPair(booking7, booking19);
                    }
                    else
                    {
                        // Only the part with a gross amount is written on its own.
                        if(nb_Brutto7.Value != 0)
                            bookingsService.NewBooking(booking7);
                        if (nb_Brutto19.Value != 0)
                            bookingsService.NewBooking(booking19);
                    }

                    booking7 = null;
                    booking19 = null;
                }
                // Runs after both the edit and the create path so the list shows the saved
                // bookings.
                bookingsViewModel.LoadDataAsync();

                // Cancelling the close keeps the dialog open for the next purchase. The member and
                // the date are kept, while the account, the amounts and the comment are cleared.
                // After an edit the next save creates new bookings instead of changing these again.
                if (cb_FensterOffen.IsChecked == true)
                {
                    args.Cancel = true;

                    this.booking7 = null;
                    this.booking19 = null;
                    PrimaryButtonText = "Speichern";
                    selectedAccount = null;
                    autoSuggestBuch.Text = string.Empty;
                    // Text is cleared rather than Value, and an empty NumberBox counts as 0 at the
                    // next save, as handled at the start of this method.
                    nb_Netto19.Text = string.Empty;
                    nb_Brutto19.Text = string.Empty;
                    nb_Netto7.Text = string.Empty;
                    nb_Brutto7.Text = string.Empty;
                    tb_Comment.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown to the user. The
                // dialog stays open, so the entered data is not lost.
                args.Cancel = true;
                MessageDialog messageDialog = new MessageDialog(string.Format("Fehler beim erstellen der Einkaufs-Buchungen: {0}", ex), "Fehler");
                _ = messageDialog.ShowAsync();
            }
        }

        /// <summary>
        /// The handler does nothing, so the secondary button just closes the dialog and nothing is
        /// saved.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
        }

        /// <summary>
        /// Opens the suggestion list on focus, so the account list as currently filtered shows
        /// before anything is typed.
        /// </summary>
        private void autoSuggestBuch_GotFocus(object sender, RoutedEventArgs e)
        {
            autoSuggestBuch.IsSuggestionListOpen = true;
        }

        /// <summary>
        /// Does the same for the member box, showing its current list as soon as it gets focus.
        /// </summary>
        private void autoSuggestBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            autoSuggestBox1.IsSuggestionListOpen = true;
        }
    }
}
