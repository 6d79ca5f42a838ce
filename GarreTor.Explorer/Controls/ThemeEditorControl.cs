/*
 * Edits the ITheme set as the DataContext, and shows itself only while that context is a theme.
 * Radio-button handlers copy each button's Tag into a highlight-style property. Click handlers
 * open Windows Forms color or font dialogs and write the chosen value back to the theme.
 * GetColorFromDialog and GetFontFromDialog convert the current WPF value to a legacy one for the
 * dialog and convert the result back. For list-based colors, the theme property to change is found
 * at run time from the selected item's binding path, so the XAML bindings decide which property
 * each entry edits.
 */
namespace GarreTor.Explorer.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Explorer.Framework.Configuration;
    using GarreTor.Interfaces;
    using GarreTor.Interfaces.Explorer;
    using GarreTor.Utilities;
    using System.Windows.Data;
    using GarreTor.Explorer.Framework.Utilities;

    public partial class ThemeEditorControl : UserControl
    {
        public ThemeEditorControl()
        {
            this.InitializeComponent();
            // Applies the visibility rule to whatever DataContext exists right after
            // InitializeComponent. Later changes, including an inherited context that arrives once
            // the control joins a tree, come through the handler subscribed next.
            SetVisibility(this.DataContext);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.ThemeEditorControl_DataContextChanged);
        }

        /// <summary>
        /// Shows the control only for an ITheme context and collapses it for null or any other
        /// object, which hides every button whose handler dereferences Theme.
        /// </summary>
        private void SetVisibility(object newDataContext)
        {
            if (newDataContext != null && newDataContext is ITheme)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
            
        }

        private void ThemeEditorControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.SetVisibility(e.NewValue);
        }

        /// <summary>
        /// Returns null whenever the DataContext is not an ITheme. The handlers below use it
        /// without a check, and the control is collapsed in that case.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        private ITheme Theme
        {
            get
            {
                return this.DataContext as ITheme;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void HighlightVisitedCodeStyle_Clicked(object sender, RoutedEventArgs e)
        {
            // Each radio button carries its enum value in Tag, and the unboxing cast throws if the
            // Tag holds anything but that exact enum type.
            Theme.HighlightVisitedCodeStyle = (HighlightVisitedCodeStyle)((RadioButton)sender).Tag;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void HighlightUnvisitedCodeStyle_Clicked(object sender, RoutedEventArgs e)
        {
            Theme.HighlightUnvisitedCodeStyle = (HighlightUnvisitedCodeStyle)((RadioButton)sender).Tag;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void HighlightExcludedCodeStyle_Clicked(object sender, RoutedEventArgs e)
        {
            Theme.HighlightExcludedCodeStyle = (HighlightVisitedCodeStyle)((RadioButton)sender).Tag;
        }

        /// <summary>
        /// Opens a modal color picker seeded with the theme's custom swatches and the brush's
        /// current color, converted to a System.Drawing.Color. On OK it returns a new brush built
        /// from the picked color. On Cancel it returns the same brush that was passed in, so a
        /// caller that assigns the result leaves the setting unchanged.
        /// </summary>
        private Brush GetColorFromDialog(Brush currentColor)
        {
            using (System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog())
            {
                colorDialog.AllowFullOpen = true;
                colorDialog.FullOpen = true;
                colorDialog.SolidColorOnly = true;
                colorDialog.CustomColors = Theme.GetDefaultCustomColorsForPicker();
                colorDialog.Color = ConversionHelper.GetLegacyColor(currentColor);
                if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return LegacyConverter.GetColor(colorDialog.Color);
                }

                return currentColor;
            }
        }

        /// <summary>
        /// Works like GetColorFromDialog, but for fonts: the IWPFFont is converted to a Windows
        /// Forms font for the dialog and the picked font is converted back. Cancel returns the
        /// original instance.
        /// </summary>
        private IWPFFont GetFontFromDialog(IWPFFont currentFont)
        {
            using (System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog())
            {
                fontDialog.AllowScriptChange = false;
                fontDialog.AllowVerticalFonts = false;
                // The dialog refuses fonts that are not installed. Color choice is hidden, while
                // effects such as strikeout and underline stay available.
                fontDialog.FontMustExist = true;
                fontDialog.Font = LegacyConverter.GetLegacyFont(currentFont);
                fontDialog.ShowApply = false;
                fontDialog.ShowColor = false;
                fontDialog.ShowEffects = true;
                fontDialog.ShowHelp = false;

                if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return LegacyConverter.GetFont(fontDialog.Font);
                }
                return currentFont;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void TreeViewItemForeColor_Click(object sender, RoutedEventArgs e)
        {
            // The selected item's Foreground binding path names the theme property that the item
            // previews. Reflection looks that name up on the theme's runtime type and writes the
            // picked brush into it. For example, for an item whose Foreground is bound to path P,
            // Theme.P is replaced, and the item's current Foreground is the dialog's starting
            // color.
            ListBoxItem currentItem = TreeViewItemListBox.SelectedItem as ListBoxItem;
            Binding b = BindingOperations.GetBinding(currentItem, ListBoxItem.ForegroundProperty);
            var property = Theme.GetType().GetProperty(b.Path.Path);
            property.SetValue(this.Theme, GetColorFromDialog(currentItem.Foreground), null);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void TreeViewItemBackColor_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as the foreground handler, but through the item's Background binding and
            // Background brush.
            ListBoxItem currentItem = TreeViewItemListBox.SelectedItem as ListBoxItem;
            Binding b = BindingOperations.GetBinding(currentItem, ListBoxItem.BackgroundProperty);
            var property = Theme.GetType().GetProperty(b.Path.Path);
            property.SetValue(this.Theme, GetColorFromDialog(currentItem.Background), null);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void CodeViewLineBackColor_Click(object sender, RoutedEventArgs e)
        {
            // Code-view items may bind either Background or Foreground to a theme property. The
            // Background binding is tried first; when it is absent, the Foreground binding and
            // brush are used, and this flag records which one applies so the dialog starts from
            // the matching brush.
            bool IsBackgroundSet = true;

            ListBoxItem currentItem = CodeViewListBox.SelectedItem as ListBoxItem;
            Binding b = BindingOperations.GetBinding(currentItem, ListBoxItem.BackgroundProperty);
            if (b == null)
            {
                b = BindingOperations.GetBinding(currentItem, ListBoxItem.ForegroundProperty);
                IsBackgroundSet = false;
            }
            var property = Theme.GetType().GetProperty(b.Path.Path);           
            property.SetValue(this.Theme, GetColorFromDialog( IsBackgroundSet ? currentItem.Background : currentItem.Foreground), null);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void TreeViewBackColor_Click(object sender, RoutedEventArgs e)
        {
            // The starting color comes from the preview text block's Background rather than from
            // the theme property itself.
            Theme.CoverageTreeBackgroundColor = GetColorFromDialog(TreeViewTextBlock.Background);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void CodeViewBackColor_Click(object sender, RoutedEventArgs e)
        {
            Theme.SourceCodeBackgroundColor = GetColorFromDialog(CodeViewTextBlock.Background);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void TreeViewFont_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling assigns the same font back, so the property setter still runs with an
            // unchanged value.
            Theme.CoverageTreeFont = GetFontFromDialog(Theme.CoverageTreeFont);

        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "UI code invoked via designer.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "UI code invoked via designer.")]
        private void CodeViewFont_Click(object sender, RoutedEventArgs e)
        {
            Theme.SourceCodeFont = GetFontFromDialog(Theme.SourceCodeFont);
        }
    }

}
