/*
 * Dialog that lets the user pick a region from the regions server list, and writes the choice back
 * to the shared selected-region setting when closed.
 */
using System;
using System.Windows;
using PelriZa.Servers;

namespace BelriDex.Dialogs
{
    public partial class RegionWindow : Window
    {
        public RegionWindow()
        {
            InitializeComponent();
            cboRegion.ItemsSource = RegionsServer.Instance.Regions;
            cboRegion.DisplayMemberPath = "DisplayName";
            cboRegion.SelectedValuePath = "Id";
            if (RegionsServer.SelectedRegion != null)
            {
                cboRegion.SelectedValue = RegionsServer.SelectedRegion.id;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (cboRegion.SelectedValue != null)
            {
                // Only a non-null selection is written, so closing with nothing chosen keeps the
                // earlier region.
                RegionsServer.SelectedRegion = RegionsServer.Instance.GetRegion((String)cboRegion.SelectedValue);
            }
            Close();
        }
    }
}
