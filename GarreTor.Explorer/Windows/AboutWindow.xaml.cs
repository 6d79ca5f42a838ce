using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Explorer.Controllers;
using GarreTor.Utilities;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : NCEWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            // ToString(3) shows only major.minor.build, for example 2.1.5 for version 2.1.5.40.
            txtGarreTorExplorerVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            txtLicenseKey.Text = GarreTorKey.LicenseKey;
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            txtCopyright.Text = copyrightAttribute.Copyright;
        }

        private void GallavelLink_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start given an address rather than a program asks the shell to open it with
            // the default handler for that address.
            Process.Start("http://www.studio.example");
        }

        private void GarreTorLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example");
        }
    }
}
