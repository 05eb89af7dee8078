/*
 * Provides a content dialog that either creates a new member or edits an existing one, depending
 * on whether a member model is passed to the constructor. The primary button handler checks that
 * first name, last name, matchcode and e-mail are filled. It then writes the values through the
 * member service and asks the member view model to reload its data. A keep-open checkbox lets the
 * user enter several new members in a row by cancelling the close and clearing the boxes. Typing
 * in either name box rebuilds the matchcode from the two initials.
 */
using Microsoft.Toolkit.Mvvm.Input;
using LightInject;


using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using QuadaRel.ViewModels;
using CoreModels = QuadaRel.Core.Models;
using QuadaRel.Services;

using System;

using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;


namespace QuadaRel.Dialogs
{
    public sealed partial class AddMemberDialog : ContentDialog
    {
        /// <summary>
        /// Resolved from the IoC container when the dialog is constructed, before
        /// InitializeComponent runs.
        /// </summary>
        private IMemberService memberService = IoC_Manager.ServiceContainer.GetInstance<IMemberService>();
        private MemberViewModel memberView;
        /// <summary>
        /// Null in add mode; in edit mode it is the instance passed in, which the primary handler
        /// changes in place before handing it to UpdateMember.
        /// </summary>
        private MemberModel memberModel;

        public AddMemberDialog(MemberViewModel memberView, CoreModels.MemberModel memberModel = null)
        {
            this.InitializeComponent();
            this.memberView = memberView;
            this.memberModel = memberModel;

            // Edit mode prefills the boxes, relabels the primary button and hides the keep-open
            // checkbox, so an edit cannot keep the dialog open.
            if (memberModel != null)
            {
                this.tb_Name.Text = memberModel.Name;
                this.tb_Lastname.Text = memberModel.LastName;
                this.tb_Matchcode.Text = memberModel.Matchcode;
                this.tb_Email.Text = memberModel.EMail;
                this.tb_Vereinsflieger.Text = memberModel.VereinsfliegerAcct;
                this.PrimaryButtonText = "Ändern";
                this.cb_FensterOffen.Visibility = Visibility.Collapsed;
            }
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try {
                // Each failed check sets args.Cancel so the dialog stays open, shows an error
                // without awaiting it, and returns, so only the first empty field is reported; the
                // Vereinsflieger box is never checked and may stay empty.
                if (String.IsNullOrWhiteSpace(this.tb_Name.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld Vorname darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                if (String.IsNullOrWhiteSpace(this.tb_Lastname.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld Nachname darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                if (String.IsNullOrWhiteSpace(this.tb_Matchcode.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld Matchcode darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                if (String.IsNullOrWhiteSpace(this.tb_Email.Text))
                {
                    args.Cancel = true;
                    MessageDialog dlg = new MessageDialog("Das Feld E-Mail darf nicht leer sein.", "Fehler");
                    _ = dlg.ShowAsync();
                    return;
                }
                if (memberModel != null)
                {
                    memberModel.Name = this.tb_Name.Text;
                    memberModel.LastName = this.tb_Lastname.Text;
                    memberModel.Matchcode = this.tb_Matchcode.Text;
                    memberModel.EMail = this.tb_Email.Text;
                    memberModel.VereinsfliegerAcct = this.tb_Vereinsflieger.Text;

                    memberService.UpdateMember(memberModel);
                }
                else {
                    // This local shadows the field, so the field stays null; with the keep-open
                    // box ticked, each later save again creates a new member.
                    MemberModel memberModel = new MemberModel() { 
                        Name = this.tb_Name.Text,
                        LastName = this.tb_Lastname.Text,
                        Matchcode = this.tb_Matchcode.Text,
                        EMail = this.tb_Email.Text,
                        VereinsfliegerAcct = this.tb_Vereinsflieger.Text,
                        ActiveStatus = true
                    };

                    memberService.NewMember(memberModel);
                }
                // Called without awaiting, so the handler goes on while the view model reloads.
                memberView.LoadDataAsync();

                // Cancelling here keeps the dialog open after a successful save and empties every
                // box for the next entry.
                if (this.cb_FensterOffen.IsChecked.GetValueOrDefault())
                {
                    args.Cancel = true;
                    this.tb_Name.Text = String.Empty;
                    this.tb_Lastname.Text = String.Empty;
                    this.tb_Matchcode.Text = String.Empty;
                    this.tb_Email.Text = String.Empty;
                    this.tb_Vereinsflieger.Text = String.Empty;
                }
            }
            catch (Exception exc) {
                // Failures from the service or the reload call land here; args.Cancel is not set,
                // so unless it was already set the dialog closes while the error text, including
                // the exception, is shown.
                MessageDialog dlg = new MessageDialog($"Fehler beim erstellen des Eintrags: {exc}", "Fehler");

                _ = dlg.ShowAsync();
            }
        }

        /// <summary>
        /// Left empty; the secondary button closes the dialog without saving.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }

        /// <summary>
        /// Builds the matchcode from the first letter of the trimmed first name followed by the
        /// first letter of the trimmed last name, e.g. " anna " and "Berg" give "aB", and an empty
        /// first name with "Berg" gives "B"; it replaces whatever was typed into the matchcode box.
        /// </summary>
        private void AutomaticMatchcode()
        {
            string name = this.tb_Name.Text.Trim();
            if (name.Length > 0)
                this.tb_Matchcode.Text = name.Substring(0, 1);
            else
                this.tb_Matchcode.Text = String.Empty;
            string last = this.tb_Lastname.Text.Trim();
            if (last.Length > 0)
                this.tb_Matchcode.Text = this.tb_Matchcode.Text + last.Substring(0, 1);
        }

        /// <summary>
        /// Both name boxes call the same rebuild, so a change in either name recomputes the
        /// matchcode from both.
        /// </summary>
        private void tb_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.AutomaticMatchcode();

        }

        private void tb_Lastname_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.AutomaticMatchcode();
        }
    }
}
