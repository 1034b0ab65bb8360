/*
 * Shows one member's profile and lets the user select or remove that member. The constructor
 * stores the app, parent window, member and mode, then setComponents fills the labels and lists
 * from the member's Member record. The button hands the member to the app via SetMemberID, or in
 * remove mode calls RemoveMember.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ElreLin
{
    /// <summary>
    /// Interaction logic for MemberDetailsWindow.xaml
    /// </summary>
    public partial class MemberDetailsWindow : Window
    {
	private Application _app;
	private Window _parent;
	
	private MemberImage _member;
	
	private bool _remove;
	
        public MemberDetailsWindow(Application app, Window parent, MemberImage member, bool remove = false)
        {
	    _app = app;
	    _parent = parent;
	    _member = member;
	    _remove = remove;
	    
            // InitializeComponent must run before setComponents, since that method writes to the
            // named XAML controls it creates.
            InitializeComponent();
            
            setComponents();
        }
        
        private void setComponents()
        {
	    // Uses the OPS context's two-decimal format and adds the current symbol on its configured
	    // side if the result lacks it; with no context it uses the culture's "C" format.
	    Func<decimal,string> formatCurrency = (value) => {
		if(_app?.OpsContext != null)
		{
		    var str = _app.OpsContext.CurrencyToString(value, 2);
		     
		    if(!String.IsNullOrEmpty(_app.OpsContext.CurrentCurrencySymbol))
			if(!str.Contains(_app.OpsContext.CurrentCurrencySymbol))
			    return (_app.OpsContext.CurrencySymbolOnRight ? str+_app.OpsContext.CurrentCurrencySymbol : _app.OpsContext.CurrentCurrencySymbol+str);
	    
		    return str;
		}
		    
		    return value.ToString("C");
	    };
	    
	    imgMember.Source = _member.profile_photo;
	    if(_remove)
		btnSelect.Content = "Remove";
	    
	    lblName.Content = _member.customer_name;
	    lblMemTitle.Content = _member.member.membership_title;
	    lblMemID.Content = "#" + _member.member.membership_id;
	    
	    // member_discount is a fraction: 0.125 becomes 12.5 and shows as "12.5 %", while 0.1 shows
	    // as "10 %".
	    lblDiscount.Content = (_member.member.member_discount*100).ToString("#0.##") + " %";
	    
	    var giftcardBalance = _member?.member?.giftcard_balance ?? 0.0m;
	    lblCredits.Content = formatCurrency(giftcardBalance);
	    lblCredits.Foreground = (giftcardBalance > 0m ? Brushes.Green : Brushes.Black);
	    
	    lblPayment.Content = (_member.member.has_card_on_file ? "YES" : "NO");
	    lblPayment.Foreground = (_member.member.has_card_on_file ? Brushes.Green : Brushes.Red);
	    
	    lblHouseAccount.Content = (_member.member.is_house_account ? "YES" : "NO");
	    lblHouseAccount.Foreground = (_member.member.is_house_account ? Brushes.Green : Brushes.Red);
	    lblAccountBalance.Content = formatCurrency(_member?.member?.house_account_balance ?? 0.0m);
	    lblAccountBalance.Foreground = (_member.member.house_account_balance == 0.0m ? Brushes.Black : Brushes.Red); 
	    
	    // The first entry of visits is taken as the last visit.
	    if(_member.member.visits != null && _member.member.visits.Count > 0)
		lblLastVisit.Content = getDatePastStr(_member.member.visits[0]);
	    
	    // Years of 1900 or earlier count as no date, leaving the label's XAML content in place.
	    if(_member.member.birthdate.Year > 1900)
		lblBirthday.Content = _member.member.birthdate.ToString("MMMM d");
	    
	    if(_member.member.anniversary.Year > 1900)
		lblAnniversary.Content = _member.member.anniversary.ToString("MMMM d");
	    
	    if(_member.member.purchases != null)
		foreach(var i in _member.member.purchases)
		    listFrequent.Items.Add(i);
	    
	    if(_member.member.attributes != null)
		foreach(var i in _member.member.attributes)
		    listTags.Items.Add(i);
		
	    if(_member.member.notes != null)
	    {
		var builder = new StringBuilder();
		
		foreach(var i in _member.member.notes)
		{
		    if(builder.Length > 0)
			builder.AppendLine("--------------------");
		    
		    // Each note renders as ##yyyy-MM-dd## followed by its details, with a dashed line
		    // between notes but none before the first.
		    builder.Append("##");
		    builder.Append(i.created_on.ToString("yyyy-MM-dd"));
		    builder.AppendLine("##");
		    builder.AppendLine(i.details);
		}
		
		lblAtts.Text = builder.ToString();
	    }
        }
        
        private string getDatePastStr(DateTime date)
        {
	    // Days is whole days, so a future date gives a negative diff and "Today"; 10 days gives "1
	    // weeks ago", and 45 days gives 45/30.5 truncated to "1 months ago".
	    var diff = DateTime.Now.Subtract(date).Days;
	    
	    if(diff < 1)
		return "Today";
	    else if(diff < 7)
		return diff.ToString() + " days ago";
	    else if(diff < 31)
		return (diff / 7).ToString() + " weeks ago";
	    else
		return ((int)(diff / 30.5)).ToString()  + " months ago";
        }
        
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
	    // This window closes before ShowPVMemberNEW runs, and in select mode the parent window is
	    // closed as well.
	    if(_remove)
	    {
		_app.RemoveMember();
		Close();
		_app.ShowPVMemberNEW();
	    }
	    else
	    {
		_app.SetMemberID(_member.member);
		Close();
		_parent.Close();
	    }
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
	    Close();
        }
    }
}
