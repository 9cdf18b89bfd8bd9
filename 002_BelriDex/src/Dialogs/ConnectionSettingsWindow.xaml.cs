/*
 * Backs a settings window for remote-poll clickers: up to five receiver rows, each a label and a
 * channel combo box, plus options to enable clickers and to force fixed channels. The constructor
 * fills the controls from user and system settings. Window_Loaded subscribes to the server's
 * receiver-list and status events, and Window_Closed removes them. UpdateRemotePoll decides which
 * panel is shown and refreshes every row through UpdateReceiver. Channel changes are written to
 * the matching receiver model and, while forcing is on, the five forced channels are saved to
 * system settings and handed to the server.
 */
using RemotePollLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace BelriDex.Dialogs
{
    public partial class ConnectionSettingsWindow : Window
    {
        /// <summary>
        /// Set true only at the end of the constructor, so guarded handlers ignore the events
        /// raised while the constructor copies settings into the controls.
        /// </summary>
        private bool hasLoaded = false;
        public ConnectionSettingsWindow()
        {
            InitializeComponent();
            // Items are compared by int value with IndexOf, so a channel missing from these
            // choices gives -1 and leaves the combo with no selection.
            foreach (var cboChannel in new[] { cboChannel0, cboChannel1, cboChannel2, cboChannel3, cboChannel4 })
                cboChannel.ItemsSource = ChannelChoices.PossibleChoices();

            optEnable.IsChecked = PelvoZo.UserSettings.SupportsClickers;
            optDisable.IsChecked = !PelvoZo.UserSettings.SupportsClickers;
            chkForceChannelChange.IsChecked = PelvoZo.SystemSettings.forceChannelChanges;
            // Reads indexes 0 to 4, so while forcing is on the stored list must hold at least five
            // entries.
            if (PelvoZo.SystemSettings.forceChannelChanges)
            {
                cboChannel0.SelectedIndex = cboChannel0.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[0]);
                cboChannel1.SelectedIndex = cboChannel1.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[1]);
                cboChannel2.SelectedIndex = cboChannel2.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[2]);
                cboChannel3.SelectedIndex = cboChannel3.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[3]);
                cboChannel4.SelectedIndex = cboChannel4.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[4]);
            }

            hasLoaded = true;
        }

        /// <summary>
        /// Removes the handlers added in Window_Loaded, so the static server events stop calling
        /// into a closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RemotePollServer.Receivers.ListChanged -= Receivers_ListChanged;
            RemotePollServer.StatusChanged -= RemotePollServer_StatusChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RemotePollServer.Receivers.ListChanged += Receivers_ListChanged;
            RemotePollServer.StatusChanged += RemotePollServer_StatusChanged;
            UpdateRemotePoll();
        }

        private void TriggerUpdateRemotePoll(object data)
        {
            UpdateRemotePoll();
        }

        private void RemotePollServer_StatusChanged(object sender, EventArgs e)
        {
            UpdateRemotePoll();
        }

        /// <summary>
        /// Checks run in order: failed shows the error style, running but unconnected shows a
        /// connecting message, and an unconnected remote server while the polling server is
        /// connected shows a prompt. Only then are the channel rows shown. A stopped server hides
        /// both panels.
        /// </summary>
        private void UpdateRemotePoll()
        {
            if(RemotePollServer.HasFailed == true)
            {
                pnlChannels.Visibility = Visibility.Collapsed;
                pnlError.Visibility = Visibility.Visible;
                pnlError.Style = (Style)this.Resources["ErrorBlock"];
                lblError.Text = Translations.RemotePollDisconnectedStatus;
                return;
            }
            if(RemotePollServer.IsRunning == true)
            {
                if(RemotePollServer.IsConnected == false)
                {
                    pnlChannels.Visibility = Visibility.Collapsed;
                    pnlError.Visibility = Visibility.Visible;
                    pnlError.Style = (Style)this.Resources["DefaultBlock"];
                    lblError.Text = Translations.Receivers_Connecting;
                    return;
                }
                // Clickers are marked supported here, once the server is running and connected,
                // not when the enable option is picked.
                PelvoZo.UserSettings.SupportsClickers = true;
                if((DojoPolling.PollingServer.IsServerConnected == true) && (RemotePollServer.ServerNotConnected == true))
                {
                    pnlChannels.Visibility = Visibility.Collapsed;
                    pnlError.Visibility = Visibility.Visible;
                    pnlError.Style = (Style)this.Resources["ErrorBlock"];
                    lblError.Text = Translations.RemotePollDisconnectedPrompt;
                    return;
                }
                pnlError.Visibility = Visibility.Collapsed;
                pnlChannels.Visibility = Visibility.Visible;
                UpdateReceiver(0, lblReceiver0, cboChannel0);
                UpdateReceiver(1, lblReceiver1, cboChannel1);
                UpdateReceiver(2, lblReceiver2, cboChannel2);
                UpdateReceiver(3, lblReceiver3, cboChannel3);
                UpdateReceiver(4, lblReceiver4, cboChannel4);
                return;
            }
            pnlError.Visibility = Visibility.Collapsed;
            pnlChannels.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With two receivers, rows 0 and 1 show their models and rows 2 to 4 take the else branch.
        /// The model kept in Tag is what cboChannel_SelectionChanged later updates.
        /// </summary>
        private void UpdateReceiver(int index, System.Windows.Controls.TextBlock text, System.Windows.Controls.ComboBox channel)
        {
            if(RemotePollServer.Receivers.Count > index)
            {
                ReceiverModel model = RemotePollServer.Receivers[index];
                text.Text = string.Format("Receiver {0} (v {1})", model.serialNumber, model.version);
                channel.SelectedIndex = channel.Items.IndexOf(model.channel);
                channel.Tag = model;
                channel.IsEnabled = true;
            }
            else
            {
                text.Text = "Unknown";
                channel.Tag = null;
                // With forcing on, an empty row still shows the forced channel for its index and
                // stays editable. Otherwise it is cleared and disabled.
                if(PelvoZo.SystemSettings.forceChannelChanges == true)
                {
                    channel.SelectedIndex = channel.Items.IndexOf(PelvoZo.SystemSettings.forcedChannels[index]);
                    channel.IsEnabled = true;
                }
                else
                {
                    channel.SelectedIndex = -1;
                    channel.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// A cleared combo has a null SelectedItem and is skipped. With forcing on, any change
        /// saves all five forced channels, not just this row's.
        /// </summary>
        private void cboChannel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (hasLoaded == false)
            {
                return;
            }
            System.Windows.Controls.ComboBox cbo = (System.Windows.Controls.ComboBox)sender;
            if(cbo.Tag != null && cbo.SelectedItem != null)
            {
                ((ReceiverModel)cbo.Tag).channel = (int)cbo.SelectedItem;
            }
            if(PelvoZo.SystemSettings.forceChannelChanges == true)
            {
                SaveForcedChannels();
            }
        }

        /// <summary>
        /// Posts the refresh to the UI context the server supplies, since controls must be changed
        /// on the UI thread. With no context, no refresh happens.
        /// </summary>
        private void Receivers_ListChanged(object sender, ListChangedEventArgs e)
        {
            SynchronizationContext context = RemotePollServer.GetUIContext();
            context?.Post(TriggerUpdateRemotePoll, null);
        }

        private void optEnableClickers_Checked(object sender, RoutedEventArgs e)
        {
            if (hasLoaded == false)
            {
                return;
            }
            // Only starts the server. Nothing is written to settings until UpdateRemotePoll sees
            // it running and connected.
            if(RemotePollServer.IsConnected == false)
            {
                RemotePollServer.Start();
            }
        }

        private void optDisableClickers_Checked(object sender, RoutedEventArgs e)
        {
            if (hasLoaded == false)
            {
                return;
            }
            PelvoZo.UserSettings.SupportsClickers = false;
            RemotePollServer.Stop();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the box raises the unchecked handler if the box was checked. That handler
            // turns forcing off and saves before the forced list is cleared here.
            chkForceChannelChange.IsChecked = false;
            PelvoZo.SystemSettings.forcedChannels = null;
            RemotePollServer.ForcedChannels = null;
            RemotePollServer.Stop();
            optDisable.IsChecked = true;
            pnlChannels.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Starts from the stored list, or a new one if none is stored, and pads it to five
        /// defaults. Each combo with a selection then replaces its entry, and empty combos keep the
        /// old value. The list is saved and given to the server, and the rows are refreshed so
        /// empty rows show the new forced values.
        /// </summary>
        private void SaveForcedChannels()
        {
            List<int> channels = PelvoZo.SystemSettings.forcedChannels;
            if (channels == null)
            {
                channels = new List<int>();
            }
            while (channels.Count < 5)
            {
                // An empty list becomes 41, 46, 51, 56, 61. A list with two entries gets 51, 56,
                // 61 appended.
                channels.Add(41 + 5 * channels.Count);
            }
            channels[0] = (cboChannel0.SelectedItem == null ? channels[0] : (int)cboChannel0.SelectedItem);
            channels[1] = (cboChannel1.SelectedItem == null ? channels[1] : (int)cboChannel1.SelectedItem);
            channels[2] = (cboChannel2.SelectedItem == null ? channels[2] : (int)cboChannel2.SelectedItem);
            channels[3] = (cboChannel3.SelectedItem == null ? channels[3] : (int)cboChannel3.SelectedItem);
            channels[4] = (cboChannel4.SelectedItem == null ? channels[4] : (int)cboChannel4.SelectedItem);

            PelvoZo.SystemSettings.forcedChannels = channels;
            PelvoZo.SystemSettings.Save();
            RemotePollServer.ForcedChannels = PelvoZo.SystemSettings.forcedChannels;

            UpdateReceiver(0, lblReceiver0, cboChannel0);
            UpdateReceiver(1, lblReceiver1, cboChannel1);
            UpdateReceiver(2, lblReceiver2, cboChannel2);
            UpdateReceiver(3, lblReceiver3, cboChannel3);
            UpdateReceiver(4, lblReceiver4, cboChannel4);
        }

        private void chkForceChannelChange_Checked(object sender, RoutedEventArgs e)
        {
            if(hasLoaded == false)
            {
                return;
            }
            // The flag is set before SaveForcedChannels, so the rows it refreshes show forced
            // channels.
            PelvoZo.SystemSettings.forceChannelChanges = true;
            SaveForcedChannels();
        }

        /// <summary>
        /// Not guarded by hasLoaded. The rows are refreshed after the flag is cleared, so empty
        /// rows become cleared and disabled.
        /// </summary>
        private void chkForceChannelChange_Unchecked(object sender, RoutedEventArgs e)
        {
            PelvoZo.SystemSettings.forceChannelChanges = false;
            RemotePollServer.ForcedChannels = null;
            UpdateReceiver(0, lblReceiver0, cboChannel0);
            UpdateReceiver(1, lblReceiver1, cboChannel1);
            UpdateReceiver(2, lblReceiver2, cboChannel2);
            UpdateReceiver(3, lblReceiver3, cboChannel3);
            UpdateReceiver(4, lblReceiver4, cboChannel4);
            PelvoZo.SystemSettings.Save();
        }
    }
}
