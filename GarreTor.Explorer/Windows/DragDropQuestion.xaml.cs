/*
 * Asks whether dropped files should replace the current results, be merged into them, or be
 * ignored, and leaves the choice in Result once the dialog closes. When the license edition lacks
 * the merge feature, only the first file is listed and the message controls switch to the
 * classic-edition text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Interaction logic for DragDropQuestion.xaml
    /// </summary>
    public partial class DragDropQuestion : NCEWindow
    {
        #region fields
        public enum DragDropAction
        {
            Nothing,
            Replace,
            Merge
        }
        #endregion

        #region properties
        public DragDropAction Result { get; private set; }
        #endregion

        #region constructors

        public DragDropQuestion(string[] files, Window owner)
        {
            // Null and empty arrays both throw ArgumentNullException.
            if (files == null || files.Length == 0)
                throw new ArgumentNullException();

            bool licenseEditionSupportsMerge = UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.MergeFeatureResults);

            InitializeComponent();

            if (licenseEditionSupportsMerge)
                Resources["files"] = files; 
            else
                Resources["files"] = new string[]{files[0]} ;

            Owner = owner;

            // The tbCompleteMsg, tbClassicMsg and tbMergeNotInClassic fields are assigned by
            // InitializeComponent, so this block has to follow it.
            if (!licenseEditionSupportsMerge)
            {
                tbCompleteMsg.IsEnabled = false;
                tbClassicMsg.IsEnabled = true;

                if (files != null && files.Length > 0)
                {
                    tbMergeNotInClassic.IsEnabled = true;
                }
            }
        }
        #endregion

        #region event handlers
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            Result = DragDropAction.Replace;
            CommonCloseClick(true, e);
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            Result = DragDropAction.Merge;
            CommonCloseClick(false, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = DragDropAction.Nothing;
            CommonCloseClick(null, e);
        }

        /// <summary>
        /// Result, not DialogResult, tells the three choices apart: Replace sets true, Merge false
        /// and Cancel null. Setting DialogResult requires the dialog to have been opened with
        /// ShowDialog.
        /// </summary>
        private void CommonCloseClick(bool? val, RoutedEventArgs e)
        {
            DialogResult = val;
            e.Handled = true;
            Close();
        }
        #endregion
    }
}
