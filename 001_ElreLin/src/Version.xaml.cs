using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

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
	    
	    try
	    {
		var path = _app.codebase.Substring(0, _app.codebase.LastIndexOf('/')+1).Replace("file:///", "");
		using(var client = new System.Net.WebClient())
		{
		    loading.Show();
		    loading.updateObj();
		    
		    var arr = client.DownloadData(_app._host + _url + "/ElreLin.dll");
		    var arr2 = client.DownloadData(_app._host + _url + "/PVPOSConnect.dll");
		    
		    File.Delete(path + "ElreLin_old.dll");
		    File.Delete(path + "PVPOSConnect_old.dll");
		    
		    File.Move(path + "ElreLin.dll", path + "ElreLin_old.dll");
		    File.Move(path + "PVPOSConnect.dll", path + "PVPOSConnect_old.dll");
		    
		    MoveFileEx(path + "ElreLin_old.dll", null, 4);
		    MoveFileEx(path + "PVPOSConnect_old.dll", null, 4);
		    
		    File.WriteAllBytes(path + "ElreLin.dll", arr);
		    File.WriteAllBytes(path + "PVPOSConnect.dll", arr2);
		    
		    loading.Hide();
		    MessageBox.Show("Vesrion updated. Please restart workstation.");
		    Close();
		}
	    }
	    catch(Exception ex)
	    {
		MessageBox.Show("Vesrion version failed: " + ex.Message);
		loading.Hide();
	    }
        }
        
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "MoveFileEx")]
	internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
    }
}
