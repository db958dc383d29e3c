/*
 * Shows an exception's message, type name and stack trace in one text box, using a resource format
 * string. It offers one button to copy that text to the clipboard and another to close the dialog.
 */
namespace Lantavel.EpicSnapr
{
    using System;
    using System.Windows;

    using Lantavel.EpicSnapr.Properties;

    /// <summary>
    /// Interaction logic for ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        #region Constructors and Destructors

        public ExceptionWindow(Exception error)
        {
            InitializeComponent();

            this.txtError.Text = 
                string.Format(
                    Lantavel.EpicSnapr.Properties.Resources.STR_ERROR_FORMAT, error.Message, error.GetType().Name, error.StackTrace);

            // Copy starts with the keyboard focus, so Enter or Space copies the error text
            // straight away.
            this.btnCopy.Focus();
        }

        #endregion

        #region Methods

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true.
            this.DialogResult = true;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.txtError.Text);
        }

        private void txtError_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
