/*
 * Searches members through the POS service and lists them in memberList. Text comes in either by
 * typing or through on-screen key buttons in KeyClick. Search_Click clears the list, calls
 * GetMembers synchronously and adds one MemberImage per member from _app.GetMemberImage. Picking
 * an item opens MemberDetailsWindow as a modal dialog. One fixed search text runs a version check
 * against the same service instead of a search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElreLin
{
    /// <summary>
    /// Interaction logic for MemberWindow.xaml
    /// </summary>
    public partial class MemberWindow : Window
    {
	private Application _app;
	private Loading _wait = new Loading();

        public MemberWindow(Application app)
        {
	    _app = app;
            InitializeComponent();
            // Closes the separate Loading window together with this one, since nothing else shown
            // closes it.
            Closed += (s, e) => _wait.Close();
        }
        
        private void searchClick()
        {
	    try
	    {
		MessageBox.Show("start ");
	    
		memberList.Items.Clear();
		
		btnSearch.IsEnabled = false;
		var members = _app.getPOSService().GetMembers(searchText.Text);
		
		if(members != null && members.success && members.members != null)
		{
		    foreach(var member in members.members)
		    {
			var custom = _app.GetMemberImage(member);
			memberList.Items.Add(custom);
		    }
		}
		
		MessageBox.Show("end ");
		btnSearch.IsEnabled = true;
		_wait.Hide();
	    }
	    catch(Exception ex)
	    {
		btnSearch.IsEnabled = true;
		_wait.Hide();
		MessageBox.Show("Error: " + ex.Message);
	    }
        }
    
        private void Search_Click(object sender, RoutedEventArgs e)
        {
	    try
	    {
		// Blank or whitespace-only text starts no request.
		if(string.IsNullOrWhiteSpace(searchText.Text))
		    return;
		
		// This fixed text, compared lower-cased, goes to the version check instead of a search.
		// Any exception from checkVersion lands in this method's catch, which also clears the
		// overlay.
		if(searchText.Text.ToLower() == "pv123")
		{
		    checkVersion();
		    return;
		}
		
		loadingPanel.IsLoading = true;
		loadingPanel.updateObj();
	    
		memberList.Items.Clear();
		
		btnSearch.IsEnabled = false;
		// The call blocks the UI thread until the service answers; the button stays disabled for
		// that time.
		var members = _app.getPOSService().GetMembers(searchText.Text);
		
		// A null result, a failed one or one without a list all leave the list empty and show no
		// message.
		if(members != null && members.success && members.members != null)
		{
		    foreach(var member in members.members)
		    {
			var custom = _app.GetMemberImage(member);
			memberList.Items.Add(custom);
		    }
		}
		
		btnSearch.IsEnabled = true;
		loadingPanel.IsLoading = false;
	    }
	    catch(Exception ex)
	    {
		// Resets the button and the overlay here too, so a failed call doesn't leave search
		// disabled behind the overlay.
		btnSearch.IsEnabled = true;
		loadingPanel.IsLoading = false;
		MessageBox.Show("Error: " + ex.Message);
	    }
        }
        
        private void SelectMember(object sender, RoutedEventArgs e)
        {
	    // Only a MemberImage selection opens details; ShowDialog keeps this window blocked until
	    // the details window closes.
	    var item = ((ListView)sender).SelectedItem;
	    
	    if(item is MemberImage mem)
	    {
		var window = new MemberDetailsWindow(_app, this, mem);
		window.ShowDialog();
	    }
        }
        
        private void KeyClick(object sender, RoutedEventArgs e)
        {
	    // The button's caption is the command. Any caption not matched below is appended
	    // lower-cased, so a key labelled "A" adds "a".
	    var val = ((Button)sender).Content.ToString();
	    
	    if(val == "<-")
	    {
		// Deletes the last character only when there is one, so backspace on empty text does
		// nothing.
		if(searchText.Text.Length > 0)
		    searchText.Text = searchText.Text.Substring(0, searchText.Text.Length - 1);
	    }
	    else if(val == "Space")
		searchText.Text += " ";
	    else if(val ==  "Х")
		searchText.Text = "";
	    else if(val == "OK")
		Search_Click(null, null);
	    else if(val == "Shift")
	    {
	    }
	    else if(val == "Go Back")
		Close();
	    else
		searchText.Text += val.ToLower();
        }
    
        private void decodeFailed(object o, ExceptionEventArgs arg)
        {
	    // ToString shows the exception type, message and stack trace, not just the message.
	    MessageBox.Show(arg.ErrorException.ToString());
        }
        
        private void downloadFailed(object o, ExceptionEventArgs arg)
        {
	    MessageBox.Show(arg.ErrorException.ToString());
        }
        
        private void checkVersion()
        {
	    using(var client = new System.Net.WebClient())
	    {
		loadingPanel.IsLoading = true;
		loadingPanel.updateObj();
		// Sends a fixed product name and the host's version. The overlay is cleared before the
		// result is looked at.
		var result = _app.getPOSService().GetVersion("Simphony", _app.OpsContext.Version);
		loadingPanel.IsLoading = false;
		
		if(result.success)
		{
		    // The version counts as up to date only when the returned message equals
		    // Application.version exactly. Any other value opens the Version window with the
		    // message and reason.
		    if(result.message == Application.version)
		    {
			MessageBox.Show("The version is up to date.");
		    }
		    else
		    {
			var window = new Version(_app, result.message, result.reason);
			window.ShowDialog();
		    }
		}
		else
		    MessageBox.Show("Get version failed: " + result.reason);
	    }
        }
    }
}
