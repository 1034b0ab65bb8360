/*
 * Shows the current and installed versions and updates the two DLLs in place. Update derives the
 * install folder from the codebase, downloads both files from the host, renames the installed ones
 * to _old names, marks those for deletion at reboot and writes the new bytes.
 */
using System;
using System.IO;
using System.Windows;

namespace ElreLin
{
    /// <summary>
    /// Interaction logic for Version.xaml
    /// </summary>
    public partial class Version : Window
    {
	private Application _app;
	
	private string _current;
	private string _url;

        public Version(Application app, string current, string url)
        {
	    _app = app;
	    _current = current;
	    _url = url;
            InitializeComponent();
            
            lblCurrent.Content = _current;
            lblYour.Content = Application.version;
        }
        
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
	    var loading = new Loading();
	    string path = null;
	    int moved = 0;
	    
	    try
	    {
		path = _app.codebase.Substring(0, _app.codebase.LastIndexOf('/')+1).Replace("file:///", "");
		using(var client = new System.Net.WebClient())
		{
		    loading.Show();
		    // Forces the loading window to render before the blocking downloads start.
		    loading.updateObj();
		    
		    var elreLinDll = client.DownloadData(_app._host + _url + "/ElreLin.dll");
		    var posConnectDll = client.DownloadData(_app._host + _url + "/PVPOSConnect.dll");
		    
		    // Both downloads finish before any file changes; stale _old files are deleted first
		    // because File.Move fails when its target exists.
		    File.Delete(path + "ElreLin_old.dll");
		    File.Delete(path + "PVPOSConnect_old.dll");
		    
		    File.Move(path + "ElreLin.dll", path + "ElreLin_old.dll");
		    // Counts the finished renames so the catch block knows which ones to undo.
		    moved = 1;
		    File.Move(path + "PVPOSConnect.dll", path + "PVPOSConnect_old.dll");
		    moved = 2;
		    
		    // Flag 4 is MOVEFILE_DELAY_UNTIL_REBOOT; with a null new name Windows deletes the _old
		    // file at the next restart.
		    MoveFileEx(path + "ElreLin_old.dll", null, 4);
		    MoveFileEx(path + "PVPOSConnect_old.dll", null, 4);
		    
		    File.WriteAllBytes(path + "ElreLin.dll", elreLinDll);
		    File.WriteAllBytes(path + "PVPOSConnect.dll", posConnectDll);
		    moved = 0;
		    
		    loading.Close();
		    MessageBox.Show("Vesrion updated. Please restart workstation.");
		    Close();
		}
	    }
	    catch(Exception ex)
	    {
		// What was moved away is put back, so both DLLs stay the installed pair.
		if(moved > 1)
		{
		    File.Delete(path + "PVPOSConnect.dll");
		    File.Move(path + "PVPOSConnect_old.dll", path + "PVPOSConnect.dll");
		}
		if(moved > 0)
		{
		    File.Delete(path + "ElreLin.dll");
		    File.Move(path + "ElreLin_old.dll", path + "ElreLin.dll");
		}
		MessageBox.Show("Vesrion version failed: " + ex.Message);
		loading.Close();
	    }
        }
        
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "MoveFileEx")]
	internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
    }
}
