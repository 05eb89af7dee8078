/*
 * A content dialog that either creates a new article or edits the one passed in, with a supplier
 * search box and a tax picker. The constructor resolves the services from the container, loads
 * suppliers and taxes, wires the search handlers and, in edit mode, prefills the fields. The
 * primary button checks the fields in a fixed order, then updates the passed model in place or
 * creates a new one, and asks the view model to reload. If the keep-open box is checked, the
 * fields are cleared and the dialog stays open for the next entry.
 */
using Windows.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using Windows.UI.Popups;
using QuadaRel.ViewModels;
using LightInject;

namespace QuadaRel.Dialogs
{
    public sealed partial class AddArtikelDialog : ContentDialog
    {
        ISupplierService supplierService;
        IArtikelService artikelService;
        ITaxService taxService;
        /// <summary>
        /// Full supplier list; the search handler always filters from this list, so shortening the
        /// text widens the matches again.
        /// </summary>
        IEnumerable<SupplierModel> suppliers;
        IEnumerable<TaxModel> taxes;
        SupplierModel _selectedSupplier;
        ArtikelViewModel _artikelViewModel;

        /// <summary>
        /// Null means create mode; otherwise this instance is changed in place on save.
        /// </summary>
        ArtikelModel _artikelModel;

        public AddArtikelDialog(ArtikelViewModel artikelViewModel, ArtikelModel artikelModel = null)
        {
            supplierService = Core.Helpers.IoC_Manager.ServiceContainer.GetInstance<ISupplierService>();
            artikelService = Core.Helpers.IoC_Manager.ServiceContainer.GetInstance<IArtikelService>();
            taxService = Core.Helpers.IoC_Manager.ServiceContainer.GetInstance<ITaxService>();

            InitializeComponent();

            // Both lists are fetched by waiting on the task results, so they are filled before
            // being bound below.
            suppliers = supplierService.GetAllSuppliersAsync(null).Result;
            taxes = taxService.GetTaxes().Result;
            autoSuggestBox1.ItemsSource = suppliers;
            // The list shows each supplier's name, and choosing one writes that name into the text
            // box.
            autoSuggestBox1.DisplayMemberPath = "Name";
            autoSuggestBox1.TextMemberPath = "Name";
            autoSuggestBox1.TextChanged += autoSuggestBox1_TextChanged;
            autoSuggestBox1.SuggestionChosen += autoSuggestBox1_SuggestionChosen;

            _artikelViewModel = artikelViewModel;
            _artikelModel = artikelModel;

            cb_Tax.ItemsSource = taxes;
            cb_Tax.DisplayMemberPath = "Value";
            // With this path, setting SelectedValue to a tax value selects the TaxModel whose
            // Value matches it; if no tax matches, nothing is selected.
            cb_Tax.SelectedValuePath = "Value";

            if (artikelModel != null)
            {
                tb_Name.Text = artikelModel.Description;
                tb_ShortName.Text = artikelModel.Matchcode;
                // The model's prices are converted for the number boxes, and back to decimal on
                // save.
                nb_Member.Value = Convert.ToDouble(artikelModel.SellingPrice_Members);
                nb_Guests.Value = Convert.ToDouble(artikelModel.SellingPrice_Guests);
                cb_Tax.SelectedValue = artikelModel.MwSt;
                PrimaryButtonText = "Ändern";
            }
        }

        private void ContentDialog_PrimaryButtonClick(global::Windows.UI.Xaml.Controls.ContentDialog sender, global::Windows.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
            try
            {
                // The first failing check cancels the close, shows its message and returns, so
                // each click reports at most one missing field.
                if (tb_Name.Text == string.Empty)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Bezeichnung darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                if (tb_ShortName.Text == string.Empty)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Abkürzung darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                // An empty number box reports NaN, and zero is rejected too, so a price of 0
                // cannot be saved.
                if (nb_Member.Value == 0 || double.IsNaN(nb_Member.Value))
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Verkaufspreis Mitglieder darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                if (nb_Guests.Value == 0 || double.IsNaN(nb_Guests.Value))
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Verkaufspreis Gäste darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }
                if (cb_Tax.SelectedValue == null)
                {
                    args.Cancel = true;
                    new MessageDialog("Das Feld Steuer darf nicht leer sein.", "Fehler").ShowAsync();
                    return;
                }

                if (_artikelModel != null)
                {
                    _artikelModel.Description = tb_Name.Text;
                    _artikelModel.Matchcode = tb_ShortName.Text;
                    _artikelModel.SellingPrice_Members = Convert.ToDecimal(nb_Member.Value);
                    _artikelModel.SellingPrice_Guests = Convert.ToDecimal(nb_Guests.Value);
                    // The tax id and the tax rate both come from the same selected TaxModel, so
                    // the two fields stay consistent.
                    _artikelModel.TaxId = ((TaxModel)cb_Tax.SelectedItem).TaxID;
                    _artikelModel.MwSt = ((TaxModel)cb_Tax.SelectedItem).Value;
                    artikelService.UpdateArtikel(_artikelModel);
                }
                else
                {
                    // Id 0 marks a new article; note that the short name comes before the name in
                    // the argument order.
                    ArtikelModel artikelModel = new ArtikelModel(0, tb_ShortName.Text, tb_Name.Text, Convert.ToDecimal(nb_Member.Value), Convert.ToDecimal(nb_Guests.Value), ((TaxModel)cb_Tax.SelectedItem).TaxID, ((TaxModel)cb_Tax.SelectedItem).Value);
                    artikelService.NewArtikel(artikelModel);
                }

                // The call is not awaited, so the dialog goes on while the list reloads.
                _artikelViewModel.LoadDataAsync();
                //im Fenster offen labeln
                if (cb_FensterOffen.IsChecked == true)
                {
                    // Clearing the fields and cancelling the close lets the user enter another
                    // article; when the box is unchecked, the dialog closes normally.
                    tb_Name.Text = string.Empty;
                    tb_ShortName.Text = string.Empty;
                    nb_Guests.Value = 0;
                    nb_Member.Value = 0;
                    cb_Tax.SelectedItem = null;
                    autoSuggestBox1.Text = string.Empty;
                    args.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // The message includes the full exception text.
                new MessageDialog($"Fehler beim erstellen eines Artikels: {ex}", "Fehler").ShowAsync();
            }
        }

        private void autoSuggestBox1_SuggestionChosen(global::Windows.UI.Xaml.Controls.AutoSuggestBox sender, global::Windows.UI.Xaml.Controls.AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // Keeps the chosen supplier object, not just its displayed name.
            _selectedSupplier = (SupplierModel)args.SelectedItem;
        }

        private void autoSuggestBox1_TextChanged(global::Windows.UI.Xaml.Controls.AutoSuggestBox sender, global::Windows.UI.Xaml.Controls.AutoSuggestBoxTextChangedEventArgs args)
        {
            string asbTxt = autoSuggestBox1.Text.ToLower();
            // Case-insensitive: the text "ab" matches any name containing "ab" or any matchcode
            // starting with "ab"; empty text matches every supplier.
            IEnumerable<SupplierModel> founded = suppliers.Where(m => m.Name.ToLower().Contains(asbTxt) || m.Matchcode.ToLower().StartsWith(asbTxt));
            autoSuggestBox1.ItemsSource = founded;
        }

        private void ContentDialog_SecondaryButtonClick(global::Windows.UI.Xaml.Controls.ContentDialog sender, global::Windows.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
        }

        private void autoSuggestBox1_GotFocus(object sender, global::Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Focusing the box opens the list with whatever the last filter left in ItemsSource.
            autoSuggestBox1.IsSuggestionListOpen = true;
        }
    }
}
