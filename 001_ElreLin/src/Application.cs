/*
 * Connects POS check events to a remote membership service. A member attached to a check gets a
 * percentage discount, and the check's items, tenders, tax and tips are sent to the service as an
 * order, which is created or updated when the check closes and cancelled when the check is voided
 * or loses all its payments. The constructor reads connection settings from an XML config file and
 * subscribes handlers to POS events. Members live in a static dictionary keyed by check number;
 * SetMemberID fills it when a member is chosen, and checkMember rebuilds entries from serialized
 * member data stored on the check. Member-funded payments go through processPayment, which pushes
 * the order with createOrder before charging the member and adding a tender. Payment ids are built
 * from the check id plus the tender's position among the check's tenders, and voidPayment uses the
 * same scheme to refund.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Micros.PosCore.Common;
using Micros.PosCore.Extensibility.Ops;
using Micros.Ops;
using DiscountDetail = Micros.PosCore.Extensibility.Ops.DiscountDetail;
using Micros.Ops.Extensibility;
using Micros.PosCore.Extensibility;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using PVPOSConnect;
using PVPOSConnect.Models;
using System.Xml.Linq;

namespace ElreLin
{
    public partial class Application : OpsExtensibilityApplication
    {
        /// <summary>
        /// Parsed config document, loaded once in the constructor and read only through getSetting.
        /// </summary>
        private XDocument _configXML;
        public string _host;
        private string _auth_id;
        private int _company;
        private string _user;
        private string _pass;
        private string _region;
        private int _payment_id;
        private int _discount_id;
        private bool _log_events;
        /// <summary>
        /// Shown in the member window title and sent in every order's order_details text.
        /// </summary>
        public static string version = "20240228";
        /// <summary>
        /// Wait indicator that processPayment shows while the remote calls run and hides in its
        /// finally block.
        /// </summary>
        private Loading _wait = new Loading();
        /// <summary>
        /// Maximum length of a check name built by getCheckName; longer names are cut to this many
        /// characters.
        /// </summary>
        private const int _check_name_limit = 20;
        /// <summary>
        /// Code base of the calling assembly, captured once; the config file path is this value
        /// with ".config" appended.
        /// </summary>
        public string codebase = null;
        public Application(IExecutionContext context)
          : base(context)
        {
            codebase = System.Reflection.Assembly.GetCallingAssembly().CodeBase;
            // The config must be loaded before any getSetting call below, because getSetting reads
            // _configXML.
            _configXML = XDocument.Load(codebase + ".config");
            _host = getSetting("host");
            _auth_id = getSetting("auth_id");
            // int.Parse throws if company_no is missing (getSetting returns null) or not numeric,
            // so the constructor fails for a bad config; payment_id and discount_id below behave
            // the same way.
            _company = int.Parse(getSetting("company_no"));
            _user = getSetting("username");
            _pass = getSetting("password");
            _region = getSetting("region");
            // A missing region becomes "region 1"; a configured value such as "2" becomes "region
            // 2".
            if (_region == null) _region = "region 1";
            else _region = "region " + _region;
            _payment_id = int.Parse(getSetting("payment_id"));
            _discount_id = int.Parse(getSetting("discount_id"));
            // Logging is on only when the setting is exactly "1"; any other value or a missing key
            // leaves it off.
            _log_events = getSetting("log_events") == "1";
            // From here on the handlers run for the POS events. Cancel-order events go through
            // handleCancelOrderEvent, and transaction-cancel previews go straight to
            // handleVoidClosedCheckEvent, so both cancel any remote order.
            OpsMiEvent += handleMiEvent;
            OpsItemDoneEvent += handleMiDoneEvent;
            OpsCloseCheckEvent += handleOpsCloseCheckEvent;
            OpsTmedVoidEvent += handleTransactionVoidEvent;
            OpsVoidClosedCheckEvent += handleVoidClosedCheckEvent;
            OpsCloseCheckEventPreview += handleOpsCloseCheckEventPreview;
            OpsPickUpCheckEvent += handleOpsPickUpCheckEvent;
            OpsCommandPreviewEvent += handleCommandEvent;
            OpsTransactionCancelPreviewEvent += handleVoidClosedCheckEvent;
            OpsFinalTenderEvent += handleFinalTenderEvent;
            OpsCancelOrderEvent += handleCancelOrderEvent;
        }

        /// <summary>
        /// Looks through every descendant of appSettings for the first element whose key attribute
        /// matches and returns its value attribute, or null when none matches. Every descendant is
        /// expected to carry a key attribute.
        /// </summary>
        private string getSetting(string key)
        {
            var config = _configXML.Root.Element("appSettings").Descendants();
            var result = config.FirstOrDefault(i => i.Attribute("key").Value == key);
            if (result != null) return result.Attribute("value").Value;
            return null;
        }

        /// <summary>
        /// Logs POS commands only for checks that already have a member entry, so commands on
        /// non-member checks produce no log line.
        /// </summary>
        public EventProcessingInstruction handleCommandEvent(object sender, OpsCommandEventArgs args)
        {
            // With no open check the id falls back to 0, which never matches a member entry
            // because entries are added under real check numbers.
            int id = OpsContext?.Check?.CheckNumber ?? default;
            if (_members != null && _members.ContainsKey(id))
            {
                OpsCommand cmd = (OpsCommand)args.Command;
                logEvent(args, cmd.ToStringForActivityLog());
            }
            return EventProcessingInstruction.Continue;
        }


        /// <summary>
        /// Returns Continue and does nothing else; addEvents attaches it to a long list of events.
        /// </summary>
        public EventProcessingInstruction handleEvent(object sender, EventMonitorArgs args)
        {
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// A final tender runs the same logic as a check close, so the order is pushed as soon as
        /// the last tender is applied.
        /// </summary>
        public EventProcessingInstruction handleFinalTenderEvent(object sender, OpsTmedEventArgs args)
        {
            handleOpsCloseCheckEvent(sender, args);
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// When logging is enabled, checkMember runs first so a member stored on a reopened check
        /// is restored before the line is written. Its return value is logged as EXT, which is true
        /// only when the entry was rebuilt during this call.
        /// </summary>
        private void logEvent(EventMonitorArgs args, string text = null)
        {
            if (_log_events)
            {
                bool member_added = checkMember();
                // getPOSService builds a fresh client for each log line.
                getPOSService().LogMessage("info", getEventMessage(args, member_added, text));
            }
        }

        /// <summary>
        /// Builds a single log line, such as "&lt;event&gt; GUI:&lt;check guid&gt; ID:12 EXT:False
        /// CUST:345 AMT:20.00 GUEST:&lt;name&gt;". The customer number is 0 when the check has no
        /// member entry, and the guid, subtotal and name stay empty when there is no check.
        /// </summary>
        private string getEventMessage(EventMonitorArgs args, bool added, string text)
        {
            int id = OpsContext?.Check?.CheckNumber ?? default;
            string guid = string.Empty;
            int customer_no = _members.ContainsKey(id) ? _members[id].result.customer_no : default;
            decimal sub_total = default;
            string name = string.Empty;
            if (OpsContext != null && OpsContext.Check != null)
            {
                name = OpsContext.CheckName;
                guid = OpsContext.Check.Guid;
                sub_total = OpsContext.Check.SubTotal;
                // Customer details, when present, are appended after the check name, separated by
                // spaces.
                if (OpsContext.Check.CustomerDetails != null) name += " " + OpsContext.Check.CustomerDetails.FirstName + " " + OpsContext.Check.CustomerDetails.LastName + " " + OpsContext.Check.CustomerDetails.Email;
            }
            string message = args.EventID + " GUI:" + guid + " ID:" + id + " EXT:" + added + " CUST:" + customer_no + " AMT:" + sub_total + " GUEST:" + name;
            if (text != null) message += " " + text;
            return message;
        }


        public EventProcessingInstruction handleCancelOrderEvent(object sender, OpsCancelOrderEventArgs args)
        {
            // Order cancellation uses the same handling as a voided closed check.
            return handleVoidClosedCheckEvent(sender, args);
        }

        /// <summary>
        /// Cancels the remote order when one was created for this check (order_id &gt; 0); the
        /// member entry itself stays in the dictionary.
        /// </summary>
        public EventProcessingInstruction handleVoidClosedCheckEvent(object sender, EventMonitorArgs args)
        {
            logEvent(args);
            checkMember();
            // This reads OpsContext.Check without a null check, so the handler expects an open
            // check.
            int id = OpsContext.Check.CheckNumber;
            if (_members.ContainsKey(id))
            {
                PVMember member = _members[id];
                if (member.order_id > 0) cancelOrder(member);
            }
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// Runs before a check closes. A remote order is cancelled here when one exists, no member
        /// payment is in progress, and the check has no unvoided tenders, so a check closing
        /// without payments leaves no order behind.
        /// </summary>
        public EventProcessingInstruction handleOpsCloseCheckEventPreview(object sender, EventMonitorArgs args)
        {
            logEvent(args);
            checkMember();
            int id = OpsContext.Check.CheckNumber;
            if (_members.ContainsKey(id))
            {
                PVMember member = _members[id];
                // payment_in_progress is checked so that a close raised while processPayment is
                // running does not cancel the order it has just created.
                if (!member.payment_in_progress && member.order_id > 0 && getPaymentCount(true) == 0)
                {
                    cancelOrder(member);
                }
            }
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// Picking up a check restores its member entry from the stored extensibility data when the
        /// dictionary does not have it yet.
        /// </summary>
        public EventProcessingInstruction handleOpsPickUpCheckEvent(object sender, OpsPickUpCheckEventArgs args)
        {
            logEvent(args);
            checkMember();
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// Returns true only when this call rebuilt an entry from check data. It returns false when
        /// the entry already existed, no stored member was found, there is no check, or an
        /// exception occurred. For an existing entry it fills in a missing check_id from the
        /// current check guid.
        /// </summary>
        private bool checkMember()
        {
            try
            {
                if (OpsContext != null && OpsContext.Check != null && OpsContext.Check.CheckNumber > 0)
                {
                    int id = OpsContext.Check.CheckNumber;
                    if (!_members.ContainsKey(id))
                    {
                        // Only the first unvoided extensibility detail with this app name and
                        // binary data is used; later ones are ignored because the method returns
                        // right away.
                        foreach (CheckDetailItem item in OpsContext.CheckDetail)
                        {
                            if (item is OpsExtensibilityDataDetail)
                            {
                                OpsExtensibilityDataDetail detail = (OpsExtensibilityDataDetail)item;
                                if (detail.ExtensibilityAppName == "ElreLin" && detail.BinaryData != null && detail.VoidLink == 0)
                                {
                                    var m = Deserialize<Member>(detail.BinaryData);
                                    // SetMemberID stores the check guid in address2, so the
                                    // restored check_id matches the one used for earlier payment
                                    // ids even if the current guid differs. When address2 is
                                    // empty, the current guid is used.
                                    PVMember member = new PVMember() { result = m, check_id = !string.IsNullOrEmpty(m.address2) ? m.address2 : OpsContext.Check.Guid };
                                    _members.Add(id, member);
                                    // Tells the operator that the member was restored from the
                                    // check, showing the detail's void link and status.
                                    OpsContext.ShowMessage("checkMember " + detail.VoidLink + " " + detail.Status);
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        PVMember member = _members[id];
                        if (string.IsNullOrEmpty(member.check_id)) member.check_id = OpsContext.Check.Guid;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a deserialization failure, are shown to the operator, and
                // the method then returns false.
                OpsContext.ShowError(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// On check close the remote order is created or updated with the current check contents,
        /// unless processPayment is running and sending its own order. The tip alert flag is
        /// cleared first.
        /// </summary>
        public EventProcessingInstruction handleOpsCloseCheckEvent(object sender, EventMonitorArgs args)
        {
            logEvent(args);
            checkMember();
            int id = OpsContext.Check.CheckNumber;
            if (_members.ContainsKey(id))
            {
                PVMember member = _members[id];
                member.tip_alert = false;
                // createOrder sets updateIfExists, so repeated closes of the same check resend the
                // same external order number instead of creating new orders.
                if (!member.payment_in_progress) createOrder(member, false);
            }
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// After an item is finished the member discount is sent again so it covers the newly added
        /// item.
        /// </summary>
        public EventProcessingInstruction handleMiDoneEvent(object sender, OpsItemDoneEventArgs args)
        {
            logEvent(args);
            setDiscount();
            return EventProcessingInstruction.Continue;
        }
        /// <summary>
        /// Matches a discount detail with the configured discount number whose menu item links
        /// include the current child's parent item.
        /// </summary>
        private bool isMemberDiscount(CheckDetailItem i) => (i is OpsDiscountDetail && ((DiscountDetail)((OpsDiscountDetail)i)).ObjectNumber == _discount_id && ((OpsDiscountDetail)i).MenuItemDetailLinks.Contains(OpsContext.CurrentChildsParentItem));

        public EventProcessingInstruction handleMiEvent(object sender, OpsMenuItemEventArgs args)
        {
            // Because && binds tighter than ||, the discount is applied for any item with a
            // positive total, or for a child item whose parent is set and differs from the child
            // itself.
            if (args.Total > decimal.Zero || OpsContext.CurrentChildsParentItem > 0 && OpsContext.CurrentChildsParentItem != OpsContext.CurrentChildItem)
            {
                setDiscount();
            }
            return EventProcessingInstruction.Continue;
        }

        /// <summary>
        /// A voided tender is refunded on the service side; voidPayment finds the payment id from
        /// the tender's position on the check.
        /// </summary>
        public EventProcessingInstruction handleTransactionVoidEvent(object sender, OpsTmedEventArgs args)
        {
            logEvent(args);
            checkMember();
            voidPayment(args.VoidDetailLink);
            return EventProcessingInstruction.Continue;
        }



        /// <summary>
        /// Returns the entry for the current check after trying to restore it from check data, or
        /// null when the check has no member.
        /// </summary>
        private PVMember getMember()
        {
            checkMember();
            int id = OpsContext.Check.CheckNumber;
            if (_members.ContainsKey(id)) return _members[id];
            return null;
        }
        /// <summary>
        /// Reverses Serialize: reads a DataContractSerializer XML payload back into T. This is how
        /// member data stored on a check is turned back into a Member.
        /// </summary>
        private static T Deserialize<T>(byte[] data)
        {
            using (var memStream = new MemoryStream(data))
            {
                var serializer = new DataContractSerializer(typeof(T));
                memStream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(memStream);
            }
        }


        /// <summary>
        /// Writes item with DataContractSerializer and returns the whole stream as bytes. ToArray
        /// copies all written bytes whatever the stream position is.
        /// </summary>
        private static byte[] Serialize<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(stream, item);
                stream.Flush();
                stream.Position = 0;
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Counts tender detail lines on the check, voided or not by default. With unvoided set,
        /// only lines whose VoidLink is 0 count. The unfiltered count equals the position the next
        /// tender will take, which processPayment uses for payment ids.
        /// </summary>
        private int getPaymentCount(bool unvoided = false)
        {
            int count = 0;
            foreach (CheckDetailItem item in OpsContext.CheckDetail)
            {
                if (item is OpsTenderMediaDetail && (!unvoided || item.VoidLink == 0)) count += 1;
            }
            return count;
        }
        /// <summary>
        /// Strips the member from the current check. It voids every unvoided member discount, then
        /// every unvoided member tender, then the stored member data, and finally cancels the
        /// remote order. The dictionary entry is removed in every case.
        /// </summary>
        public void RemoveMember()
        {
            int id = OpsContext.Check.CheckNumber;
            if (_members.ContainsKey(id))
            {
                while (true)
                {
                    // The detail list is searched again on each pass because each void changes it.
                    // The loop ends when no matching line remains or a void fails, so a failing
                    // void cannot repeat forever.
                    OpsDiscountDetail item_discount = (OpsDiscountDetail)this.OpsContext.CheckDetail.FirstOrDefault(i => i is OpsDiscountDetail && ((DiscountDetail)((OpsDiscountDetail)i)).ObjectNumber == this._discount_id && i.VoidLink == 0);
                    if (item_discount == null || !voidItem(item_discount)) break;
                }
                while (true)
                {
                    OpsTenderMediaDetail item_tender = (OpsTenderMediaDetail)this.OpsContext.CheckDetail.FirstOrDefault(i => i is OpsTenderMediaDetail && ((TenderMediaDetail)((OpsTenderMediaDetail)i)).ObjectNumber == this._payment_id && i.VoidLink == 0);
                    if (item_tender == null || !voidItem(item_tender)) break;
                }
                // Only the first unvoided member data line is voided.
                CheckDetailItem item = this.OpsContext.CheckDetail.FirstOrDefault(i => i is OpsExtensibilityDataDetail && ((OpsExtensibilityDataDetail)i).ExtensibilityAppName == "ElreLin" && i.VoidLink == 0);
                if (item != null) voidItem(item);
                cancelOrder(_members[id]);
            }
            _members.Remove(id);
        }

        /// <summary>
        /// Returns false when the void is refused or the detail link cannot be retrieved after
        /// voiding, which stops the loops in RemoveMember.
        /// </summary>
        private bool voidItem(CheckDetailItem item)
        {
            // The line is voided by its detail link, then the same link is retrieved again with
            // DetailLinkRetrieve; either command failing returns false.
            OpsCommand cmd = new OpsCommand(OpsCommandType.VoidDetailLink);
            cmd.Number = item.DetailLink;
            if (this.OpsContext.ProcessCommand(cmd).IsFailed) return false;
            cmd = new OpsCommand(OpsCommandType.DetailLinkRetrieve);
            cmd.Number = item.DetailLink;
            if (OpsContext.ProcessCommand(cmd).IsFailed) return false;
            return true;
        }

        /// <summary>
        /// Shows the details window when the check already has a member, and the member search
        /// window otherwise. Errors from either window are shown to the operator instead of being
        /// thrown.
        /// </summary>
        private void SetMemberNEW()
        {
            try
            {
                checkMember();
                int id = OpsContext.Check.CheckNumber;
                if (_members.ContainsKey(id))
                {
                    new MemberDetailsWindow(this, null, this.GetMemberImage(_members[id].result), true).ShowDialog();
                }
                else
                {
                    ShowPVMemberNEW();
                }
            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
            }
        }
        public POSService getPOSService()
        {
            // Each call builds a new service client from the config values read in the
            // constructor, so no connection state is kept between calls.
            return new POSService(_host, _auth_id, _company, _user, _pass, _region);
        }
        public void ShowPVMemberNEW()
        {
            // The window is modal and receives this application; processPayment checks the
            // dictionary after it closes to see whether a member was attached.
            var window = new MemberWindow(this);
            window.Title = "Gallavel v." + version;
            window.ShowDialog();
        }
        private string getCheckName(Member member)
        {
            // Builds "Last, First" and cuts it to the limit. A 16-character last name and a
            // 9-character first name make 27 characters, trimmed to 20: the last name, the comma,
            // the space and the first two letters of the first name.
            string result = member.last_name + ", " + member.first_name;
            if (result.Length > _check_name_limit) result = result.Substring(0, _check_name_limit);
            return result;
        }

        /// <summary>
        /// Static, so every Application instance shares it. Entries are keyed by check number and
        /// stay until RemoveMember removes them; checkMember rebuilds missing entries from check
        /// data.
        /// </summary>
        private static Dictionary<int, PVMember> _members = new Dictionary<int, PVMember>();

        /// <summary>
        /// Per-check member state. order_id is the remote order number, with 0 meaning none.
        /// check_id is the base for external order numbers and payment ids. payment_in_progress
        /// keeps processPayment from running twice at once and keeps the close handlers from
        /// interfering.
        /// </summary>
        private class PVMember
        {
            public Member result { get; set; }
            public bool payment_in_progress { get; set; }
            public bool tip_alert { get; set; }
            public int order_id { get; set; }
            public string check_id { get; set; }
            public string ext_order_id { get; set; }
        }

        /// <summary>
        /// Attaches a member to the current check. If a check exists and already has an entry, the
        /// entry is replaced and nothing new is stored. Otherwise a check is begun when none is
        /// open, the entry is added, a trimmed member copy is stored on the check, and the check is
        /// renamed. A positive member discount is applied in every path that does not return early.
        /// </summary>
        public void SetMemberID(Member member)
        {
            PVMember m = new PVMember() { result = member };
            // An empty guid means no check has been begun yet.
            bool check_exists = !string.IsNullOrEmpty(OpsContext.Check.Guid);
            if (check_exists && _members.ContainsKey(OpsContext.Check.CheckNumber)) _members[OpsContext.Check.CheckNumber] = m;
            else
            {
                if (!check_exists)
                {
                    OpsCommand comm = new OpsCommand(OpsCommandType.ChecknameNew);
                    comm.Text = getCheckName(member);
                    CommandResult cmd_res = OpsContext.ProcessCommand(comm);
                    // If the POS refuses to begin a check, the method returns without adding
                    // anything.
                    if (!cmd_res.IsSuccess) return;
                }
                // The guid is read after ChecknameNew, so a newly begun check supplies its own
                // guid.
                m.check_id = OpsContext.Check.Guid;
                _members.Add(OpsContext.Check.CheckNumber, m);
                // Only the listed fields are copied. address2 carries the check guid, which
                // checkMember reads back as check_id.
                var save_member = new Member() { customer_no = member.customer_no, company_no = member.company_no, customer_name = member.customer_name, membership_id = member.membership_id, membership_title = member.membership_title, member_discount = member.member_discount, giftcard_balance = member.giftcard_balance, has_card_on_file = member.has_card_on_file, profile_photo = member.profile_photo, birthdate = member.birthdate, anniversary = member.anniversary, address2 = OpsContext.Check.Guid };
                byte[] data = Serialize<Member>(save_member);
                // The display text is "Member: " plus the customer name. The reference joins the
                // customer number, the membership id and the check id as
                // "PV-<customer>-<membership>|<check id>".
                ExtensibilityDataInfo edi = new ExtensibilityDataInfo("Member: " + member.customer_name, "PV-" + member.customer_no.ToString() + "-" + member.membership_id + "|" + m.check_id, data);
                edi.SetPrintOnDisplayOnly();
                OpsContext.Check.AddExtensibilityData(edi);
                // A check that existed before gets a check name built from the member's name,
                // using the same length limit as a new check.
                if (check_exists)
                {
                    OpsCommand comm = new OpsCommand(OpsCommandType.ChecknameRecalled);
                    comm.Text = getCheckName(member);
                    OpsContext.ProcessCommand(comm);
                }
            }
            if (m.result.member_discount > decimal.Zero) setDiscount(m);
        }
        /// <summary>
        /// Copies obj by a BinaryFormatter round trip through memory; T must be marked serializable
        /// or Serialize throws.
        /// </summary>
        public static T CreateDeepCopy<T>(T obj)
        {
            using (var memStream = new MemoryStream())
            {
                var binForm = new BinaryFormatter();
                binForm.Serialize(memStream, obj);
                memStream.Seek(0, SeekOrigin.Begin);
                return (T)binForm.Deserialize(memStream);
            }
        }


        /// <summary>
        /// Applies the member discount as a percentage discount with the configured object number.
        /// It does nothing when there is no member or the check has no menu items. A
        /// member_discount of 0.15 is sent as the text "15.00".
        /// </summary>
        private void setDiscount(PVMember member = null)
        {
            if (member == null) member = getMember();
            if (member == null || !OpsContext.CheckDetail.Any(i => i is OpsMenuItemDetail)) return;
            decimal discount = member.result.member_discount;
            if (discount > decimal.Zero)
            {
                OpsCommand cmd = new OpsCommand(OpsCommandType.AddDiscountObjectNumberPercentage);
                cmd.Number = _discount_id;
                cmd.Text = (discount * 100).ToString();
                this.OpsContext.ProcessCommand(cmd);
            }
        }
        /// <summary>
        /// Removes inclusive tax from the item total and adds the net amount and the tax to the
        /// running totals. For a line of 11.00 with 1.00 inclusive tax and a sales count of 2, the
        /// net is 10.00 and the rate is 5.00 each. A sales count of zero would throw
        /// DivideByZeroException.
        /// </summary>
        private OrderItem getOrderItem(MenuItemDetail item, ref decimal total, ref decimal tax)
        {
            decimal item_tax = 0;
            foreach (DetailTaxDataPerRate rate in item.TaxData.GetActiveTaxRateData())
            {
                if (rate.Inclusive) item_tax += rate.Tax;
            }
            decimal amt = item.Total - item_tax;
            total += amt;
            tax += item_tax;
            return new OrderItem() { attributes = item.MajGrpObjNum.ToString(), id = item.MiObjNum.ToString(), name = item.Name, rate = amt / item.DecimalSalesCount, quantity = item.DecimalSalesCount };
        }
        /// <summary>
        /// Asks the service to cancel the member's order. order_id is reset to 0 only after the
        /// call returns without throwing, so a failed cancel keeps the number for a later attempt.
        /// Errors are shown to the operator.
        /// </summary>
        private void cancelOrder(PVMember member)
        {
            try
            {
                var order = new Order() { order_info = new Orderinfo() { order_no = member.order_id, customer_no = member.result.customer_no, external_order_no = member.ext_order_id, company_no = member.result.company_no } };
                POSService service = getPOSService();
                service.CancelOrder(order);
                member.order_id = 0;
            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Builds an order from the check and sends it with updateIfExists set, storing the
        /// returned order number on success. It returns the order even when the service reports
        /// failure. It returns null when there is no member or the check has no detail lines, which
        /// callers such as processPayment must handle.
        /// </summary>
        private Order createOrder(PVMember member, bool isPV)
        {
            if (member == null || OpsContext.CheckDetail.Count == 0) return null;
            decimal total = 0;
            decimal discount_total = 0;
            decimal tax = 0;

            POSService service = getPOSService();
            List<OrderItem> items = new List<OrderItem>();
            // The external order number is the check id, so every resend for this check targets
            // the same remote order.
            member.ext_order_id = member.check_id;
            foreach (CheckDetailItem item in OpsContext.CheckDetail)
            {
                if (item is OpsMenuItemDetail)
                {
                    OpsMenuItemDetail menu_item = (OpsMenuItemDetail)item;
                    items.Add(getOrderItem(menu_item, ref total, ref tax));
                    // Condiments and combo sides become their own order lines, and their net
                    // amounts and inclusive tax are added to the same totals.
                    foreach (MenuItemDetail detail in menu_item.Condiments) items.Add(getOrderItem(detail, ref total, ref tax));
                    foreach (MenuItemDetail detail in menu_item.ComboSides) items.Add(getOrderItem(detail, ref total, ref tax));
                }
                else if (item is OpsDiscountDetail)
                {
                    // Discount lines have negative totals on the check, so they are negated to
                    // give a positive discount_total.
                    discount_total += item.Total * -1;
                }
            }

            // Inclusive tax removed from the item lines is added back to the check's tax so the
            // order's tax_total covers both.
            tax = OpsContext.Check.Tax + tax;
            // The check's Other amount and its automatic service charge are both reported as tip.
            decimal tip = OpsContext.Check.Other;
            decimal auto_tip = OpsContext.Check.AutoServiceCharge;

            Orderinfo info = new Orderinfo()
            {
                customer_no = member.result.customer_no,
                external_order_no = member.ext_order_id,
                company_no = member.result.company_no,
                order_date = DateTime.Now,
                order_status = "completed",
                order_via = "connectedpos",
                order_note = "Table #: " + OpsContext.Check.DiningTableID.ToString() + ", Check #:" + OpsContext.Check.CheckNumber.ToString(),
                order_source = "Simphony",
                tax_total = tax,
                discount_total = discount_total,
                flag_paid = -1,
                flag_verified = -1,
                flag_pulled = -1,
                flag_shipped = -1,
                flag_completed = -1,
                flag_followup = 0,
                flag_returned = 0,
                flag_modified = 0,
                updateIfExists = true,
                user = new User() { employee_id = OpsContext.TransEmployeeID.ToString(), first_name = OpsContext.TransEmployeeFirstName, last_name = OpsContext.TransEmployeeLastName, username = OpsContext.TransEmployeeFullName }
            };

            Order order = new Order() { order_info = info, items = items, payments = new List<OrderPayment>() };
            order.order_details = "Version " + version + " " + OpsContext.Version;

            decimal paid_total = 0;
            int payment_inx = 0;
            // Walks the tenders in check order. payment_inx counts every tender, voided or not, so
            // a tender's index stays the same when an earlier tender is voided.
            foreach (CheckDetailItem item in OpsContext.CheckDetail)
            {
                if (item is OpsTenderMediaDetail)
                {
                    if (item.VoidLink == 0)
                    {
                        paid_total += item.Total;
                        if (item.Total > decimal.Zero)
                        {
                            OpsTenderMediaDetail item_payment = (OpsTenderMediaDetail)item;
                            var amt = item_payment.Total;
                            // Tenders named "Gallavel" are the member's own account payments and
                            // are left out of the POS payment list.
                            if (item_payment.Name != "Gallavel" && amt > decimal.Zero)
                            {
                                OrderPayment payment = new OrderPayment();
                                payment.payment_type = "POS";
                                payment.transaction_amount = amt;
                                payment.charged_on = info.order_date;
                                payment.transaction_status = "processed";
                                // The first tender uses the check id alone and later ones add
                                // their position: with check id G, the third tender on the check
                                // gets "G_2".
                                payment.transaction_id = payment_inx == 0 ? member.check_id : member.check_id + '_' + payment_inx.ToString();
                                payment.tipIncluded = true;
                                order.payments.Add(payment);
                            }
                        }
                    }
                    payment_inx += 1;
                }
            }
            // Order total is net items plus tips plus tax minus discounts. With items 20.00, no
            // tips, tax 2.00 and no discount the total is 22.00. Payments of 25.00 then add 3.00
            // to tip and raise the total to 25.00.
            decimal order_total = total + tip + auto_tip + tax - discount_total;
            if (paid_total > order_total)
            {
                tip += paid_total - order_total;
                order_total = paid_total;
            }

            // For a member payment, any entered amount above what is still owed becomes tip. With
            // a total of 22.00, 10.00 already paid and 15.00 entered, tip grows by 15 - 22 + 10 =
            // 3.00 and the total becomes 25.00.
            if (isPV)
            {
                decimal entered_amt = getEnteredAmount();
                if (entered_amt > order_total - paid_total)
                {
                    tip += entered_amt - order_total + paid_total;
                    order_total = entered_amt + paid_total;
                }

            }
            info.order_total = order_total;
            info.sub_total = total;
            info.tip_total = tip + auto_tip;
            // Each POS tender carries the share of tax and discount that its amount is of the
            // order total, now that the total is known.
            foreach (OrderPayment payment in order.payments)
            {
                if (payment.transaction_amount < info.order_total)
                {
                    // A payment of 11.00 on a total of 22.00 with 2.00 tax and 4.00 discount gives
                    // a ratio of 0.5, so 1.00 tax and 2.00 discount. Midpoint values round away
                    // from zero.
                    decimal ratio = payment.transaction_amount / info.order_total;
                    payment.tax_amount = Math.Round(ratio * info.tax_total, 2, MidpointRounding.AwayFromZero);
                    payment.discount_total = Math.Round(ratio * info.discount_total, 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    // A payment covering the whole total carries the full tax and discount.
                    payment.tax_amount = info.tax_total;
                    payment.discount_total = info.discount_total;
                }
            }

            CreateOrderResult result = service.CreateOrder(order);

            if (result.success)
            {
                member.order_id = result.order_id;
            }
            return order;
        }

        /// <summary>
        /// The methods marked ExtensibilityMethod are the entry points the POS can call. SetMember
        /// opens the member windows, and each SetPayment method passes its payment type text to
        /// processPayment.
        /// </summary>
        [ExtensibilityMethod]
        public void SetMember()
        {
            SetMemberNEW();
        }
        [ExtensibilityMethod]

        public void SetPaymentHouse()
        {
            processPayment("house");
        }

        [ExtensibilityMethod]
        public void SetPaymentCard()
        {
            processPayment("cardonfile");
        }

        [ExtensibilityMethod]
        public void SetPaymentBalance()
        {
            processPayment("paywithbalance");
        }
        [ExtensibilityMethod]
        public void SetPaymentAuto()
        {
            processPayment("auto");
        }
        [ExtensibilityMethod]
        public void SetPaymentInvoice()
        {
            processPayment("cardtheninvoice");
        }
        [ExtensibilityMethod]
        public void SetPaymentBalanceThenCard()
        {
            processPayment("balancethencard");
        }
        /// <summary>
        /// Parses the operator's entry area. An entry without a decimal point is read as cents, so
        /// "1250" gives 12.50 and "12.5" gives 12.5. An empty or unparsable entry returns 0 instead
        /// of throwing.
        /// </summary>
        private decimal getEnteredAmount()
        {
            try
            {
                decimal result = decimal.Parse(OpsContext.EntryArea);
                if (!OpsContext.EntryArea.Contains(".")) result = result / 100;
                return result;
            } catch (Exception)
            {
                return decimal.Zero;
            }
        }
        /// <summary>
        /// Charges the member for the current check. It first pushes the order so the service knows
        /// the totals, then charges the amount owed or entered, and adds a tender of the charged
        /// amount to the check. With no member on the check it opens the member window and, if a
        /// member was attached, calls itself once more.
        /// </summary>
        private void processPayment(string type)
        {
            PVMember member = null;
            try
            {
                checkMember();
                int id = OpsContext.Check.CheckNumber;
                if (_members.ContainsKey(id))
                {
                    member = _members[id];

                    // A second call while a payment is running does nothing, which keeps two
                    // charges from overlapping on the same check.
                    if (!member.payment_in_progress)
                    {
                        member.payment_in_progress = true;
                        decimal amount = getEnteredAmount();

                        decimal tip_amount = decimal.Zero;
                        _wait.Show();
                        ExtensionMethods.updateObj(_wait);
                        // createOrder with isPV set turns any entered amount above the remaining
                        // balance into tip. If it returns null for an empty check, the next line
                        // throws and the catch shows the generic failure message.
                        var order = createOrder(member, true);
                        decimal discount_amount = order.order_info.discount_total;
                        decimal tax_amount = order.order_info.tax_total;
                        decimal tip = order.order_info.tip_total;
                        decimal total = order.order_info.order_total;
                        // A positive entry below the order total is charged as entered. Otherwise
                        // tenders already on the check are subtracted: a total of 25.00 with 10.00
                        // already paid charges 15.00.
                        if (amount > decimal.Zero && amount < total) total = amount;
                        else if (OpsContext.Check.Payment > decimal.Zero) total -= OpsContext.Check.Payment;
                        // Tax and discount already assigned to POS tenders in the order are
                        // subtracted, so this payment carries only what remains.
                        tax_amount -= order.payments.Sum(i => i.tax_amount);
                        discount_amount -= order.payments.Sum(i => i.discount_total);
                        if (total > decimal.Zero)
                        {
                            // The unfiltered tender count is the position the new tender will
                            // take, so this id matches the one createOrder and voidPayment compute
                            // for that tender later.
                            int payment_inx = getPaymentCount();
                            Payment payment = new Payment()
                            {
                                tax_amount = tax_amount,
                                amount = total,
                                discount_amount = discount_amount,
                                tip = tip,
                                processor = "pos",
                                customer_no = member.result.customer_no,
                                membership_id = member.result.membership_id,
                                ticketID = member.ext_order_id,
                                external_order_no = member.ext_order_id,
                                payment_type = type,
                                payment_id = payment_inx == 0 ? member.check_id : member.check_id + '_' + payment_inx.ToString(),
                                provider = "Simphony",
                                reference_type = "order",
                                order_no = member.order_id,
                                tipIncluded = true
                            };
                            POSService service = getPOSService();
                            PaymentResult result = service.ProcessPayment(payment);
                            if (type != "void")
                            {
                                if (result.success)
                                {
                                    // The tender uses the configured payment object number and the
                                    // amount the service actually charged, written with two
                                    // decimals, so 15 becomes "15.00".
                                    OpsCommand comm = new OpsCommand(OpsCommandType.AddTenderMedia);
                                    comm.Arguments = "Cash:Cash";
                                    comm.Number = _payment_id;
                                    comm.Text = result.amount.ToString("##########0.00");
                                    OpsContext.ShowMessage("Payment Processed #" + result.transaction_no.ToString());
                                    if (tip_amount > decimal.Zero) member.tip_alert = true;
                                    CommandResult cmd_res = OpsContext.ProcessCommand(comm);
                                    // If the POS refuses the tender, the charge is refunded under
                                    // the same payment id, and the order is cancelled when the
                                    // check has no other unvoided tenders.
                                    if (!cmd_res.IsSuccess)
                                    {
                                        service.ProcessRefund(payment.payment_id);
                                        if (getPaymentCount(true) == 0) cancelOrder(member);
                                    }
                                }
                                else OpsContext.ShowError("This member payment failed, please try a different payment method.");
                            }
                        }
                    }
                }
                else
                {
                    SetMember();
                    if (_members.ContainsKey(id)) processPayment(type);
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed service call, shows the same generic failure
                // message to the operator.
                OpsContext.ShowError("This member payment failed, please try a different payment method");
            }
            finally
            {
                // Only a call that found a member reaches this cleanup, so the outer call that
                // opened the member window does not clear the flag a second time.
                if (member != null)
                {
                    this._wait.Hide();
                    member.payment_in_progress = false;
                }

            }
        }

        /// <summary>
        /// Finds the voided tender by its detail link and rebuilds its payment id from its position
        /// among all the check's tenders, the same way processPayment and createOrder number them.
        /// The service then refunds that id.
        /// </summary>
        private void voidPayment(int detailLink)
        {
            PVMember member = null;
            try
            {
                int id = OpsContext.Check.CheckNumber;
                if (_members.ContainsKey(id))
                {
                    member = _members[id];
                    int payment_inx = 0;
                    foreach (CheckDetailItem item in OpsContext.CheckDetail)
                    {
                        if (item is OpsTenderMediaDetail)
                        {
                            if (item.DetailLink == detailLink)
                            {
                                string payment_id = payment_inx == 0 ? member.check_id : member.check_id + '_' + payment_inx.ToString();
                                POSService service = getPOSService();
                                GenericResult result = service.ProcessRefund(payment_id);
                                if (result.success)
                                {
                                    // After a successful refund, the remote order is cancelled
                                    // once no unvoided tenders remain on the check.
                                    if (getPaymentCount(true) == 0) cancelOrder(member);
                                }
                                else if (((TenderMediaDetail)((OpsTenderMediaDetail)item)).ObjectNumber == _payment_id) OpsContext.ShowError("The member payment could not be refunded: " + result.reason);
                                break;
                            }
                            payment_inx += 1;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                OpsContext.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Subscribes handleEvent, which only returns Continue, to a long list of POS events. Some
        /// of these events also have real handlers subscribed in the constructor.
        /// </summary>
        private void addEvents()
        {
            OpsChangeServingPeriodPreviewEvent += handleEvent;
            OpsNoSaleEvent += handleEvent;
            OpsNoSalePreviewEvent += handleEvent;
            OpsOrderTypeChangedEvent += handleEvent;
            OpsOrderTypeChangedPreviewEvent += handleEvent;
            OpsOpenCashDrawerEvent += handleEvent;
            OpsCloseCashDrawerEvent += handleEvent;
            OpsAssignCashDrawerEvent += handleEvent;
            OpsStartSimEvent += handleEvent;
            OpsWorkstationUpEvent += handleEvent;
            OpsChangeServingPeriodEvent += handleEvent;
            OpsDiscountOverrideEvent += handleEvent;
            OpsWorkstationDownEvent += handleEvent;
            OpsExitSimEvent += handleEvent;
            OpsUnassignCashDrawerEvent += handleEvent;
            OpsAuthorizationPreviewEvent += handleEvent;
            OpsFormatCheckNumberEvent += handleEvent;
            OpsVoucherEvent += handleEvent;
            OpsVoidClosedCheckEventPreview += handleEvent;
            OpsCancelOrderEvent += handleEvent;
            OpsCancelOrderEventPreview += handleEvent;
            OpsPrinterDataEvent += handleEvent;
            OpsTransactionCancelPreviewEvent += handleEvent;
            OpsTransactionCancelEvent += handleEvent;
            OpsAuthorizationEvent += handleEvent;
            OpsPageLoadedEvent += handleEvent;
            OpsCommandEvent += handleEvent;
            OpsReceiptCountEvent += handleEvent;
            OpsCustomReceiptEvent += handleEvent;
            OpsChangeDueEvent += handleEvent;
            OpsVoidReasonEvent += handleEvent;
            OpsCustomOrderDeviceEventArgs += handleEvent;
            OpsTaxDueEvent += handleEvent;
            OpsCreditCardAuthorizationEvent += handleEvent;
            OpsReadyEvent += handleEvent;
            OpsItemSelectedEvent += handleEvent;
            OpsDiscountEnginePreviewEvent += handleEvent;
            OpsDiscountEngineEvent += handleEvent;
            OpsShiftIncrementEvent += handleEvent;
            OpsCheckForOpenChecksEvent += handleEvent;
            OpsAsyncExtensibilityMessage += handleEvent;
            OpsEventsStartPreviewEvent += handleEvent;
            OpsEventsEndEvent += handleEvent;
            OpsEventsSelectPreviewEvent += handleEvent;
            OpsEventsSelectEvent += handleEvent;
            OpsCMBankDepositReferenceEntryEvent += handleEvent;
            OpsCheckCashDrawerEvent += handleEvent;
            OpsEventsEndPreviewEvent += handleEvent;
            OpsBackupKdsActiveEvent += handleEvent;
            OpsNavigationItemSelectedEvent += handleEvent;
            OpsWeighedMiEvent += handleEvent;
            OpsAutomaticDiscountEvent += handleEvent;
            OpsReportGeneratedEvent += handleEvent;
            OpsReportGeneratedPreviewEvent += handleEvent;
            OpsVoidClosedCheckEvent += handleEvent;
            OpsCreditCardAuthorizationPreviewEvent += handleEvent;
            OpsActiveKitchenThemeEvent += handleEvent;
            OpsErrorMessageEvent += handleEvent;
            OpsTimerEvent += handleEvent;
            OpsNewTransactionEvent += handleEvent;
            OpsSystemCancelOrderEvent += handleEvent;
            OpsSystemCancelOrderPreviewEvent += handleEvent;
            OpsExitEvent += handleEvent;
            OpsInitEvent += handleEvent;
            OpsDatabaseTablesChangedEvent += handleEvent;
            OpsTotalDueEvent += handleEvent;
            OpsVoidCheckEventPreview += handleEvent;
            OpsEventsStartEvent += handleEvent;
            OpsTransferCheckEventPreview += handleEvent;
            OpsSvcVoidPreviewEvent += handleEvent;
            OpsSvcVoidEvent += handleEvent;
            OpsSvcPreviewEvent += handleEvent;
            OpsSvcEvent += handleEvent;
            OpsDscVoidPreviewEvent += handleEvent;
            OpsDscVoidEvent += handleEvent;
            OpsDscCancelledEvent += handleEvent;
            OpsDscCancelledVoidEvent += handleEvent;
            OpsDscPreviewEvent += handleEvent;
            OpsDscEvent += handleEvent;
            OpsMiCancelledEvent += handleEvent;
            OpsMiCancelledVoidEvent += handleEvent;
            OpsMiCancelledReturnEvent += handleEvent;
            OpsMiEvent += handleEvent;
            OpsMiReturnEvent += handleEvent;
            OpsMiVoidEvent += handleEvent;
            OpsMiPreviewEvent += handleEvent;
            OpsSignInPreviewEvent += handleEvent;
            OpsSignInEvent += handleEvent;
            OpsSignOutPreviewEvent += handleEvent;
            OpsSignOutEvent += handleEvent;
            OpsVoidCheckEvent += handleEvent;
            OpsClockEvent += handleEvent;
            OpsSvcCancelledVoidEvent += handleEvent;
            OpsClockInPreviewEvent += handleEvent;
            OpsClockOutPreviewEvent += handleEvent;
            OpsClockOutEvent += handleEvent;
            OpsAsciiDataPreviewEvent += handleEvent;
            OpsAsciiDataEvent += handleEvent;
            OpsMiVoidPreviewEvent += handleEvent;
            OpsMiReturnPreviewEvent += handleEvent;
            OpsClockInEvent += handleEvent;
            OpsSvcCancelledEvent += handleEvent;
            OpsExtensibilityEvent += handleEvent;
            OpsSelectedItemChangedEvent += handleEvent;
            OpsReopenClosedCheckEventPreview += handleEvent;
            OpsReopenClosedCheckEvent += handleEvent;
            OpsReprintClosedCheckEventPreview += handleEvent;
            OpsReprintClosedCheckEvent += handleEvent;
            OpsCloseCheckEventPreview += handleEvent;
            OpsCloseCheckEvent += handleEvent;
            OpsBeginCheckEventPreview += handleEvent;
            OpsBeginCheckEvent += handleEvent;
            OpsAdjustClosedCheckEventPreview += handleEvent;
            OpsAdjustClosedCheckEvent += handleEvent;
            OpsAddCheckEventPreview += handleEvent;
            OpsAddCheckEvent += handleEvent;
            OpsSelectedItemCompleteQueryEvent += handleEvent;
            OpsExtensibilityPreviewEvent += handleEvent;
            OpsDetailFormatQueryEvent += handleEvent;
            OpsExtensibilityVoidPreviewEvent += handleEvent;
            OpsExtensibilityCancelledVoidEvent += handleEvent;
            OpsExtensibilityCancelledEvent += handleEvent;
            OpsExtensibilityVoidEvent += handleEvent;
            OpsSvcTotalEvent += handleEvent;
            OpsSvcTotalPreviewEvent += handleEvent;
            OpsPickUpCheckEventPreview += handleEvent;
            OpsPickupLoanEvent += handleEvent;
            OpsTndrEvent += handleEvent;
            OpsTndrPreviewEvent += handleEvent;
            OpsTmedEvent += handleEvent;
            OpsTmedPreviewEvent += handleEvent;
            OpsTmedVoidEvent += handleEvent;
            OpsTmedVoidPreviewEvent += handleEvent;
            OpsPickupLoanPreviewEvent += handleEvent;


            OpsTransferCheckEvent += handleEvent;
        }

        /// <summary>
        /// Formats a member for the details window. A discount of 0.15 shows as "15 %", and the
        /// balance is prefixed with the POS currency symbol. A photo is loaded only when its value
        /// starts with "/" or "http"; any other value leaves no photo.
        /// </summary>
        public MemberImage GetMemberImage(Member member)
        {
            MemberImage m = new MemberImage()
            {
                member = member,
                customer_name = member.customer_name,
                member_discount = (member.member_discount * 100).ToString("#0.##") + " %",
                giftcard_balance = this.OpsContext.CurrentCurrencySymbol + member.giftcard_balance.ToString(),
                has_card_on_file = member.has_card_on_file ? "Yes" : "No"
            };
            if (!string.IsNullOrEmpty(member.profile_photo))
            {
                // A photo value starting with "/" is treated as a path on the membership service
                // host and gets a key query parameter; values starting with "http" are used as
                // they are.
                if (member.profile_photo.StartsWith("/")) m.profile_photo = this.loadImage("https://api.gallavel.com" + member.profile_photo + "?key=YOUR_API_KEY");
                else if (member.profile_photo.StartsWith("http")) m.profile_photo = this.loadImage(member.profile_photo);
            }
            return m;
        }
        /// <summary>
        /// Creates a BitmapImage from an absolute URI using the default cache option. A string that
        /// is not an absolute URI makes the Uri constructor throw.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage loadImage(string url)
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(url, UriKind.Absolute);
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.Default;
            image.EndInit();
            return image;
        }
    }
}
