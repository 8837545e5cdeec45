/*
 * Registers and releases a network license against an EMS web service, driven by an entitlement ID
 * that is either typed in or read from the registry at load. Each handler builds its own
 * EMSConnect and logs in with the ID through loginByEID. It then copies the returned session ID
 * onto that connection and fetches the entitlement XML. Registering adds a machine lock code,
 * creates an activation, appends the returned license keys and an AID line to lservrc next to the
 * executable, and records NETEID/NETAID in the registry. Releasing asks for a permission ticket
 * for the stored AID, turns it into a revocation ticket locally, uploads it, and blanks those
 * registry values. Server replies are appended to a hidden log text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Gemalto.PSC.Utils;
namespace Gemalto.PscDemo.EntitlementCreation
{
    /// <summary>
    /// No connection or session object is kept between handlers; each one rebuilds its
    /// EMSConnectConfig from the hidden URL and port boxes and WS_VERSION.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Hidden multiline log (Visible is false in InitializeComponent). Both updateTextMessage
        /// overloads append to it, so its text only grows while the form is open.
        /// </summary>
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnRevoke;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textEID;
        private System.Windows.Forms.TextBox textCustomerID;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Hidden. Its text, either the designer default or EMS_URL from the constructor, becomes
        /// emsURL for every config built here; textPort plays the same role for emsPort.
        /// </summary>
        private System.Windows.Forms.TextBox textURL;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textPort;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// The designer keeps this label invisible, but CheckStatus still writes the mode text into
        /// it.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Its Enabled state is decided by Form1_Load and textEID_TextChanged; a click runs
        /// btnRegist_Click.
        /// </summary>
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Overwritten from the loginByEID reply by each handler that logs in. Within this class it
        /// is only read right after being set, to copy it onto that handler's own EMSConnect.
        /// </summary>
        protected string sessionId = string.Empty;
        // チェック
        string WS_VERSION = "v4_2";
        public Form1()
        {
            InitializeComponent();
            // The ?? operator falls back to the designer default only when the variable is unset;
            // a variable set to an empty string still replaces the text. Both boxes are hidden, so
            // the environment is the only way to change the server or port here.
            textURL.Text = Environment.GetEnvironmentVariable("EMS_URL") ?? textURL.Text;
            textPort.Text = Environment.GetEnvironmentVariable("EMS_PORT") ?? textPort.Text;
        }

        // 結果のXMLを表示
        private void updateTextMessage(string testname, string message, EMSConnect connect)
        {
            // Two blank lines separate entries. The Result and Info lines come from the reply last
            // stored on connect, so this must be called right after the request it reports on.
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText("********~~Test: " + testname + "~~********");
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText(message);
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText("********~~Result: " + connect.emsResponse.serverCode);
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText("********~~Info: " + connect.emsResponse.serverMessage);
        }

        /// <summary>
        /// Overload for steps without a server reply; it closes the entry with a rule line instead
        /// of status lines.
        /// </summary>
        private void updateTextMessage(string testname, string message)
        {
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText("********~~Test: " + testname + "~~********");
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText(message);
            textBox1.AppendText(System.Environment.NewLine);
            textBox1.AppendText("************************************************");
            textBox1.AppendText(System.Environment.NewLine);
        }

        /// <summary>
        /// Picks the mode from whether any sntlcloudp_configuration_*.xml file sits directly in the
        /// startup folder; subfolders are not searched. One or more matches gives 0 and the
        /// leased-mode text, none gives 1 and the on-premise text.
        /// </summary>
        private int CheckStatus()
        {
            int ret_val = 0;

            // Check License mode
            DirectoryInfo dinfo = new DirectoryInfo(Application.StartupPath);
            FileInfo[] files = dinfo.GetFiles("sntlcloudp_configuration_*.xml", SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
            {
                ret_val = 0;
                toolStripStatusLabel1.Text = "Cloud Serverd - Leased Mode";
            }
            else
            {
                ret_val = 1;
                toolStripStatusLabel1.Text = "On-Premise Mode";
            }

            return ret_val;
        }

        /// <summary>
        /// Repeats the login and entitlement fetch of the click handlers and reports whether the
        /// feature carries a LICENSE_TYPE attribute of exactly "0". It returns false on a failed
        /// login stat, a non-OK entitlement fetch, or any other type value. When the server cannot
        /// be reached, it also closes the form before returning false. As a side effect it fills
        /// textCustomerID.
        /// </summary>
        private bool CheckNetworkLicense()
        {
            string entitlementId = textEID.Text;
            string entId = "";

            // EMSConnectインスタンスを初期化
            EMSConnectConfig config = new EMSConnectConfig();
            config.emsURL = textURL.Text;
            config.emsPort = textPort.Text;
            config.emsWSVersion = WS_VERSION;
            EMSConnect connect = new EMSConnect();

            // ログインパラメータを設定
            var parameters = new Dictionary<string, string>();
            parameters.Add("eid", entitlementId);
            try
            {
                connect.Post(config, "", @"/loginByEID.xml", parameters);
            }
            catch (Exception)
            {
                MessageBox.Show("EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return false;
            }

            // Builds a log-only text of the parameters, for example a single entry eid=X gives
            // "eid = X"; it is not sent anywhere.
            var parameterString = string.Join(" & ", parameters.Select(m => m.Key + " = " + m.Value));
            this.updateTextMessage("Login", "Params: " + parameterString, connect);

            XmlDocument xmldoc = new XmlDocument();
            // serverMessage holds the raw XML body. The login counts only when the stat element
            // reads exactly "ok" in lower case; the entitlement fetch below is judged by
            // serverCode instead.
            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var nodes = xmldoc.SelectNodes(@"EMSResponse/stat");
            if (nodes[0].InnerText != "ok")
            {
                return false;
            }

            // Login後にセッション情報を取得しなおす必要がある
            sessionId = xmldoc.SelectNodes(@"EMSResponse/sessionId")[0].InnerText;
            entId = xmldoc.SelectNodes(@"EMSResponse/entId")[0].InnerText;
            connect.EMSSessionId = sessionId;

            // Entitlement IDの情報を取得
            parameters.Clear();
            // The path uses the entId from the login reply, not the typed entitlement ID: an entId
            // of 123 gives /ws/entitlement/123.ws.
            connect.Get(config, "", string.Concat(@"/ws/entitlement/", entId, ".ws"), parameters);
            this.updateTextMessage("Get Entitlement", "EntId: " + entId, connect);
            if (connect.emsResponse.serverCode != "OK")
            {
                return false;
            }

            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var pkId = xmldoc.SelectNodes(@"entitlement/productKey/pkId")[0].InnerText;
            var itemId = xmldoc.SelectNodes(@"entitlement/productKey/Item/ItemId")[0].InnerText;
            var availableQuantitys = xmldoc.SelectNodes(@"entitlement/productKey/Item/availableQuantity")[0].InnerText;
            textCustomerID.Text = xmldoc.SelectNodes(@"entitlement/customerIdentifier/custIdentifier")[0].InnerText;

            //License_modelが0の場合はNetworkライセンス
            var licenseModelAttributes = xmldoc.SelectNodes(@"entitlement/productKey/Item/product/feature/licenseModel/attribute");
            var licenseType = "";
            foreach( XmlNode node in licenseModelAttributes)
            {
                if (node.SelectSingleNode("Name").InnerText== "LICENSE_TYPE")
                {
                    licenseType = node.SelectSingleNode("value").InnerText;
                    break;
                }
            }

            if(licenseType == "0" )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the form from the registry. If the General key is missing, the method returns
        /// before focusing anything, so both buttons keep their designer state, which is disabled.
        /// Assigning textEID.Text raises textEID_TextChanged, so a stored 36-character ID has
        /// already logged in and enabled Activate by the time the branches below set the final
        /// button state.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            CheckStatus();
 
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\Sybelix\MDrafLT\2020\General", false);
            if (regkey != null)
            {
                textEID.Text = (string)regkey.GetValue("NETEID");
                // A stored AID means this machine already holds an activation, so only Revoke is
                // offered; an empty one offers only Activate.
                string aid = (string)regkey.GetValue("NETAID");
                regkey.Close();

                if (textEID.Text.Length > 0)
                {
                    bool netlic = CheckNetworkLicense();

                    // A non-network entitlement ends the tool. The warning says this program
                    // handles network licenses and points to the stand-alone program instead.
                    if( !netlic )
                    {
                        MessageBox.Show("ライセンスファイルはスタンドアロン用です。\n本プログラムはネットワークライセンス用（LMTNet.exe）です。\nスタンドアロンライセンス用のプログラム（LMTStd.exe）をお使いください。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Close();
                        return;
                    }
                    else
                    {
                        if (aid.Length > 0)
                        {
                            btnActivate.Enabled = false;
                            btnRevoke.Enabled = true;
                        }
                        else
                        {
                            btnActivate.Enabled = true;
                            btnRevoke.Enabled = false;
                        }
                    }
                }
                else
                {
                    // No stored ID: both buttons stay off until typing a 36-character ID enables
                    // Activate through textEID_TextChanged.
                    btnActivate.Enabled = false;
                    btnRevoke.Enabled = false;
                }
            }
            else
            {
                return;
            }
            btnActivate.Focus();
        }

        /// <summary>
        /// Writes lservrc in the startup folder using Shift_JIS. A missing file is first created
        /// holding a single empty line. The append then adds the first licenseCnt entries of
        /// licensestring, one per line, followed by "#AID=" and aid. Existing content is kept, so
        /// each registration adds another key block and AID line. licenseCnt must not exceed the
        /// array length.
        /// </summary>
        private void createLicenseFile(string[] licensestring, int licenseCnt,string aid)
        {
            Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

            string licFilepath = Application.StartupPath + "\\" + "lservrc";
            if (!File.Exists(licFilepath))
            {
                StreamWriter nf = new StreamWriter(licFilepath, false, sjisEnc);
                nf.WriteLine("");
                nf.Close();
            }
            StreamWriter licFile = new StreamWriter(licFilepath, true, sjisEnc);
            for ( var i = 0; i < licenseCnt; i++)
            {
                licFile.WriteLine(licensestring[i]);
            }
            licFile.Write("#AID=");
            licFile.WriteLine(aid);
            licFile.Close();
        }
        /// <summary>
        /// Returns the text after the first "AID=" found on any line of lservrc, or an empty string
        /// when no line has it. Example: the line "#AID=abc" written by createLicenseFile gives
        /// IndexOf 1, start 5, result "abc".
        /// </summary>
        private string getAidfromLicense()
        {
            var aid = "";
            string curline;
            string licFilepath = Application.StartupPath + "\\" + "lservrc";
            StreamReader licFile = new StreamReader(licFilepath);
            while ( (curline = licFile.ReadLine()) != null)
            {
                int idx = curline.IndexOf("AID=");
                if( idx >= 0)
                {
                    int adridx = idx + 4;
                    aid = curline.Substring(adridx);
                    break;
                }
            }
            licFile.Close();

            return aid;
        }

        /// <summary>
        /// Activate flow. It logs in, reads the entitlement, and requests an activation bound to
        /// this machine's lock code. On success it retrieves the license keys, writes lservrc,
        /// stores NETEID/NETAID under the subkey Form1_Load reads, and closes the form. Each failed
        /// step shows an error dialog and returns, leaving any earlier server-side steps as they
        /// are.
        /// </summary>
        private void btnRegist_Click(object sender, System.EventArgs e)
        {
            string entitlementId = textEID.Text;
            string entId = "";

            // EMSConnectインスタンスを初期化
            EMSConnectConfig config = new EMSConnectConfig();
            config.emsURL = textURL.Text;
            config.emsPort = textPort.Text;
            config.emsWSVersion = WS_VERSION;
            EMSConnect connect = new EMSConnect();

            // ログインパラメータを設定
            var parameters = new Dictionary<string, string>();
            parameters.Add("eid", entitlementId);
            try
            {
                connect.Post(config, "", @"/loginByEID.xml", parameters);
            }
            catch (Exception)
            {
                MessageBox.Show("EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
 
            var parameterString = string.Join(" & ", parameters.Select(m => m.Key + " = " + m.Value));
            this.updateTextMessage("Login", "Params: " + parameterString, connect);

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var nodes = xmldoc.SelectNodes(@"EMSResponse/stat");
            // In this handler, login success is judged by the stat text, while the entitlement
            // fetch below is judged by serverCode.
            if (nodes[0].InnerText != "ok")
            {
                MessageBox.Show("Entitlement IDでのログインに失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Login後にセッション情報を取得しなおす必要がある
            sessionId = xmldoc.SelectNodes(@"EMSResponse/sessionId")[0].InnerText;
            entId = xmldoc.SelectNodes(@"EMSResponse/entId")[0].InnerText;
            connect.EMSSessionId = sessionId;

            // Entitlement IDの情報を取得
            parameters.Clear();
            connect.Get(config, "", string.Concat(@"/ws/entitlement/", entId, ".ws"), parameters);
            this.updateTextMessage("Get Entitlement", "EntId: " + entId, connect);
            if (connect.emsResponse.serverCode != "OK")
            {
                MessageBox.Show("Entitlement IDの登録情報の取得に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var pkId = xmldoc.SelectNodes(@"entitlement/productKey/pkId")[0].InnerText;
            var itemId = xmldoc.SelectNodes(@"entitlement/productKey/Item/ItemId")[0].InnerText;
            var availableQuantitys = xmldoc.SelectNodes(@"entitlement/productKey/Item/availableQuantity")[0].InnerText;
            var fpType = "";
            textCustomerID.Text = xmldoc.SelectNodes(@"entitlement/customerIdentifier/custIdentifier")[0].InnerText;
            // The PRIMARY_1_CRITERIA value picks the fingerprint kind. The same fpType goes to
            // getLockCode and into the activation XML; with no such attribute it stays empty.
            var activationAttributeNames = xmldoc.SelectNodes(@"entitlement/productKey/Item/activationAttributes/attributeGroup/attribute");
            foreach (XmlNode node in activationAttributeNames)
            {
                if (node.SelectSingleNode("attributeName").InnerText == "PRIMARY_1_CRITERIA")
                {
                    fpType = node.SelectSingleNode("attributeValue").InnerText;
                    break;
                }
            }

            // Locking codeを生成し登録IDの作成をサーバーに依頼する
            MachineLockCode lockCodeClass = new MachineLockCode();
            string lockCode = lockCodeClass.getLockCode(fpType);
            string script = XMLParam.getCreateAndCompleteActivationNetworkXML(itemId, pkId,
                                                           fpType, lockCode);

            // parameters was cleared before the entitlement fetch and is still empty here, so the
            // XML script is the whole request. Any reply other than "Created" sends control into
            // the recovery branch below, whatever the actual cause.
            connect.Put(config, script, @"/ws/activation.ws", parameters);
            this.updateTextMessage("CreateAndCompleteActivation", "pkId: " + pkId, connect);

            // 既に登録済みの場合は、旧ライセンスを解除する
            if (connect.emsResponse.serverCode != "Created")
            {

                // This branch reads its stored ID and AID from a different General subkey than the
                // one Form1_Load reads and this method writes at the end. It proceeds only when
                // that stored ID matches the typed one ignoring case. Otherwise it fails with the
                // dialog ending in 2, or the one ending in 3 when the key is missing.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\Sybelix\MDrafLT\2018\General");
                if (regkey != null)
                {
                    string eid = (string)regkey.GetValue("NETEID");
                    string oldAid = (string)regkey.GetValue("NETAID");
                    regkey.Close();

                    if (eid.ToUpper() == textEID.Text.ToUpper())
                    {
                        parameters.Clear();
                        parameters.Add("aid", oldAid);
                        // The revocation request must pass on both serverCode OK and stat ok
                        // before the reply's permissionTicket and rid are read.
                        connect.Post(config, "", @"/createRevocationRequest.xml", parameters);
                        this.updateTextMessage("createRevocationRequest", "aid: " + oldAid, connect);
                        if (connect.emsResponse.serverCode != "OK")
                        {
                            MessageBox.Show("AIDのリクエスト処理に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        xmldoc.LoadXml(connect.emsResponse.serverMessage);
                        if (xmldoc.SelectNodes(@"EMSResponse/stat")[0].InnerText != "ok")
                        {
                            MessageBox.Show("permissionTicetの取得に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        string permTkt = xmldoc.SelectNodes(@"EMSResponse/permissionTicket")[0].InnerText;
                        string rid = xmldoc.SelectNodes(@"EMSResponse/rid")[0].InnerText;

                        // バイト列に戻す
                        string intString = permTkt.Substring(1, permTkt.Length - 2);
                        byte[] secpermTkt = SMUtils.IntStringToByte(intString);
                        System.IO.File.WriteAllBytes("permissionTkt", secpermTkt);

                        // A RevokeByPermissionTicket instance aimed at localhost turns the
                        // permission ticket into revocation ticket bytes. These are converted back
                        // to text with SMUtils.ByteToIntString, saved to revocationTkt, and
                        // uploaded with the rid from the permission reply.
                        RevokeByPermissionTicket revoke = new RevokeByPermissionTicket();
                        revoke.Server_Name = "localhost";
                        byte[] revTkt = revoke.revoke(secpermTkt);

                        string revTktstr = SMUtils.ByteToIntString(revTkt);
                        System.IO.File.WriteAllText("revocationTkt", revTktstr);

                        parameters.Clear();
                        parameters.Add("revokeTicket", revTktstr);
                        parameters.Add("rid", rid);
                        // The upload must pass on both serverCode OK and stat ok before the old
                        // activation counts as released.
                        connect.Post(config, "", @"/uploadRevocationOutput.xml", parameters);
                        this.updateTextMessage("uploadRevocationOutput", "rid: " + rid, connect);
                        if (connect.emsResponse.serverCode != "OK")
                        {
                            MessageBox.Show("revocationTicetの登録に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        xmldoc.LoadXml(connect.emsResponse.serverMessage);
                        if (xmldoc.SelectNodes(@"EMSResponse/stat")[0].InnerText != "ok")
                        {
                            MessageBox.Show("旧ライセンスの解除に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        this.updateTextMessage("Remove Fingerprint", "Complete Revocation!");
                        // After a confirmed revocation, both values under that other subkey are
                        // blanked; CreateSubKey opens it for writing. The same activation script
                        // is then sent again, and a second non-Created reply fails with the dialog
                        // ending in 1.
                        regkey = Registry.LocalMachine.CreateSubKey(@"Software\Sybelix\MDrafLT\2018\General");
                        regkey.SetValue("NETEID", "");
                        regkey.SetValue("NETAID", "");
                        regkey.Close();

                        // 再度ネットワーク登録ID作成
                        script = XMLParam.getCreateAndCompleteActivationNetworkXML(itemId, pkId,
                                                           fpType, lockCode);

                        connect.Put(config, script, @"/ws/activation.ws", parameters);
                        this.updateTextMessage("CreateAndCompleteActivation", "pkId: " + pkId, connect);

                        if (connect.emsResponse.serverCode != "Created")
                        {
                            MessageBox.Show("登録IDの作成に失敗しました。1", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("登録IDの作成に失敗しました。2", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                }
                else
                {
                    MessageBox.Show("登録IDの作成に失敗しました。3", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;

                }
            }
            // successLocation comes from whichever activation Put succeeded last and names the
            // activation to fetch: a location L gives /ws/activation/L.ws.
            var location = connect.emsResponse.successLocation;

            connect.Get(config, "", string.Concat(@"/ws/activation/", location, ".ws"), parameters);
            this.updateTextMessage("Retrieve Activation", "location: " + location, connect);
            if (connect.emsResponse.serverCode != "OK")
            {
                MessageBox.Show("ライセンスの登録に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            // Every licenseKey node under licenseKeyInfo is copied in document order. With zero
            // nodes, createLicenseFile still writes the AID line. Only the first lineItem aid is
            // kept.
            var licenseKeyNodes = xmldoc.SelectNodes(@"groupActivation/licenseKeyInfo/licenseKey");
            var numOfNodes = licenseKeyNodes.Count;
            string[] licenseStrs = new string[numOfNodes];

            for ( var i = 0; i < numOfNodes; i++)
            {
                licenseStrs[i] = licenseKeyNodes[i].InnerText;
            }

            var aid = xmldoc.SelectNodes(@"groupActivation/userInput/lineItem/aid")[0].InnerText;
            createLicenseFile( licenseStrs,numOfNodes,aid);
            this.updateTextMessage("Regist Fingerprint", "Complete Activation!");
            MessageBox.Show("ネットワークライセンスの登録を終了しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Recorded under the subkey Form1_Load reads, so the next start sees a non-empty
            // NETAID and offers only Revoke.
            RegistryKey newkey = Registry.LocalMachine.CreateSubKey(@"Software\Sybelix\MDrafLT\2020\General");
            newkey.SetValue("NETEID", textEID.Text);
            newkey.SetValue("NETAID", aid);
            newkey.Close();

            Close();
  }

        /// <summary>
        /// Revoke flow. It runs the same login and entitlement fetch, then revokes the AID stored
        /// under the General subkey. The revocation calls use only the AID and the returned rid;
        /// the entitlement fetch refreshes textCustomerID. If the key is missing, nothing happens
        /// after the fetch. On success both registry values are blanked and the form closes.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
           string entitlementId = textEID.Text;
            string entId = "";

            // EMSConnectインスタンスを初期化
            EMSConnectConfig config = new EMSConnectConfig();
            config.emsURL = textURL.Text;
            config.emsPort = textPort.Text;
            config.emsWSVersion = WS_VERSION;
            EMSConnect connect = new EMSConnect();

            // ログインパラメータを設定
            var parameters = new Dictionary<string, string>();
            parameters.Add("eid", entitlementId);
            try
            {
                connect.Post(config, "", @"/loginByEID.xml", parameters);
            }
            catch (Exception)
            {
                MessageBox.Show("EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            var parameterString = string.Join(" & ", parameters.Select(m => m.Key + " = " + m.Value));
            this.updateTextMessage("Login", "Params: " + parameterString, connect);

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var nodes = xmldoc.SelectNodes(@"EMSResponse/stat");
            if (nodes[0].InnerText != "ok")
            {
                MessageBox.Show("EMSサーバへのEntitlement IDでのログインに失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Login後にセッション情報を取得しなおす必要がある
            sessionId = xmldoc.SelectNodes(@"EMSResponse/sessionId")[0].InnerText;
            entId = xmldoc.SelectNodes(@"EMSResponse/entId")[0].InnerText;
            connect.EMSSessionId = sessionId;

            // Entitlement IDの情報を取得
            parameters.Clear();
            connect.Get(config, "", string.Concat(@"/ws/entitlement/", entId, ".ws"), parameters);
            this.updateTextMessage("Get Entitlement", "EntId: " + entId, connect);
            if (connect.emsResponse.serverCode != "OK")
            {
                MessageBox.Show("EMSサーバからの登録情報の取得に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            xmldoc.LoadXml(connect.emsResponse.serverMessage);
            var pkId = xmldoc.SelectNodes(@"entitlement/productKey/pkId")[0].InnerText;
            var itemId = xmldoc.SelectNodes(@"entitlement/productKey/Item/ItemId")[0].InnerText;
            var availableQuantitys = xmldoc.SelectNodes(@"entitlement/productKey/Item/availableQuantity")[0].InnerText;
            textCustomerID.Text = xmldoc.SelectNodes(@"entitlement/customerIdentifier/custIdentifier")[0].InnerText;

            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\Sybelix\MDrafLT\2020\General", false);
            if (regkey != null)
            {
                string aid = (string)regkey.GetValue("NETAID");
                regkey.Close();

                //aidがから場合はlservrcから取得する
                if (aid.Length == 0)
                {
                    aid = getAidfromLicense();
                }


                parameters.Clear();
                parameters.Add("aid", aid);
                // The AID comes from the registry or, when that is empty, from lservrc via
                // getAidfromLicense. Both serverCode OK and stat ok are required before the ticket
                // and rid are read.
                connect.Post(config, "", @"/createRevocationRequest.xml", parameters);
                this.updateTextMessage("createRevocationRequest", "aid: " + aid, connect);
                if (connect.emsResponse.serverCode != "OK")
                {
                    MessageBox.Show("AIDのリクエスト処理に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                xmldoc.LoadXml(connect.emsResponse.serverMessage);
                if (xmldoc.SelectNodes(@"EMSResponse/stat")[0].InnerText != "ok")
                {
                    MessageBox.Show("permissionTicetの取得に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string permTkt = xmldoc.SelectNodes(@"EMSResponse/permissionTicket")[0].InnerText;
                string rid = xmldoc.SelectNodes(@"EMSResponse/rid")[0].InnerText;

                // バイト列に戻す
                string intString = permTkt.Substring(1, permTkt.Length - 2);
                // Same ticket handling as the recovery branch of btnRegist_Click: one character is
                // trimmed at each end, the rest is converted, and a copy is kept in the working
                // directory.
                byte[] secpermTkt = SMUtils.IntStringToByte(intString);
                System.IO.File.WriteAllBytes("permissionTkt", secpermTkt);

                RevokeByPermissionTicket revoke = new RevokeByPermissionTicket();
                revoke.Server_Name = "localhost";
                byte[] revTkt = revoke.revoke(secpermTkt);

                string revTktstr = SMUtils.ByteToIntString(revTkt);
                System.IO.File.WriteAllText("revocationTkt", revTktstr);

                parameters.Clear();
                parameters.Add("revokeTicket", revTktstr);
                parameters.Add("rid", rid);
                connect.Post(config, "", @"/uploadRevocationOutput.xml", parameters);
                this.updateTextMessage("uploadRevocationOutput", "rid: " + rid, connect);
                if (connect.emsResponse.serverCode != "OK")
                {
                    MessageBox.Show("revocationTicetの登録に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                xmldoc.LoadXml(connect.emsResponse.serverMessage);
                if (xmldoc.SelectNodes(@"EMSResponse/stat")[0].InnerText != "ok")
                {
                    MessageBox.Show("ライセンスの解除に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                this.updateTextMessage("Remove Fingerprint", "Complete Revocation!");

                MessageBox.Show("ライセンスの解除を終了しました。本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The registry is cleared only after the confirmation dialog is dismissed. With
                // NETEID empty, the next Form1_Load disables both buttons.
                regkey = Registry.LocalMachine.CreateSubKey(@"Software\Sybelix\MDrafLT\2020\General");
                regkey.SetValue("NETEID", "");
                regkey.SetValue("NETAID", "");
                regkey.Close();
                Close();
            }
        }

        /// <summary>
        /// Reacts to every edit of the entitlement box. Only text exactly 36 characters long
        /// triggers a login and entitlement fetch. Success shows the customer identifier and
        /// enables Activate; a failed login or fetch returns silently and leaves the previous
        /// customer text and buttons as they were. Any other length clears the customer box and
        /// disables both buttons. An unreachable server closes the form, even when the edit comes
        /// from Form1_Load assigning the stored ID.
        /// </summary>
        private void textEID_TextChanged(object sender, EventArgs e)
        {
           if (textEID.Text.Length == 36)
            {
                string entitlementId = textEID.Text;
                string entId = string.Empty;


                // EMSConnectインスタンスを初期化
                EMSConnectConfig config = new EMSConnectConfig();
                config.emsURL = textURL.Text;
                config.emsPort = textPort.Text;
                config.emsWSVersion = WS_VERSION;
                EMSConnect connect = new EMSConnect();


                // ログインパラメータを設定
                var parameters = new Dictionary<string, string>();
                parameters.Add("eid", entitlementId);
                try
                {
                    connect.Post(config, "", @"/loginByEID.xml", parameters);
                }
                catch (Exception)
                {
                    MessageBox.Show("EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }

                var parameterString = string.Join(" & ", parameters.Select(m => m.Key + " = " + m.Value));

                this.updateTextMessage("Login", "Params: " + parameterString, connect);

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(connect.emsResponse.serverMessage);
                var nodes = xmldoc.SelectNodes(@"EMSResponse/stat");
                if (nodes[0].InnerText != "ok")
                {
                    return;
                }

                // Login後にセッション情報を取得しなおす必要がある
                sessionId = xmldoc.SelectNodes(@"EMSResponse/sessionId")[0].InnerText;

                entId = xmldoc.SelectNodes(@"EMSResponse/entId")[0].InnerText;

                connect.EMSSessionId = sessionId;

                // Entitlement IDの情報を取得
                parameters.Clear();
                connect.Get(config, "", string.Concat(@"/ws/entitlement/", entId, ".ws"), parameters);
                this.updateTextMessage("Get Entitlement", "EntId: " + entId, connect);
                if (connect.emsResponse.serverCode != "OK")
                {
                    return;
                }
                xmldoc.LoadXml(connect.emsResponse.serverMessage);
                textCustomerID.Text = xmldoc.SelectNodes(@"entitlement/customerIdentifier/custIdentifier")[0].InnerText;
                // Revoke is not enabled here; only Form1_Load turns it on, and only from a stored
                // AID.
                btnActivate.Enabled = true;

            }
            else
            {
                textCustomerID.Text = "";
                btnActivate.Enabled = false;
                btnRevoke.Enabled = false;

            }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The log box, the URL and port fields with their labels, and the
        /// status label are created hidden, and both action buttons start disabled. It wires Revoke
        /// to btnDelete_Click, Activate to btnRegist_Click, the exit button to button1_Click, and
        /// also hooks textEID_TextChanged and Form1_Load. Renaming those methods requires updating
        /// these lines.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnRevoke = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textEID = new System.Windows.Forms.TextBox();
            this.textCustomerID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textURL = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textPort = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.btnActivate = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.MenuText;
            this.textBox1.ForeColor = System.Drawing.Color.Lime;
            this.textBox1.Location = new System.Drawing.Point(374, 9);
            this.textBox1.Margin = new System.Windows.Forms.Padding(2);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(472, 328);
            this.textBox1.TabIndex = 2;
            this.textBox1.Visible = false;
            // 
            // btnRevoke
            // 
            this.btnRevoke.Enabled = false;
            this.btnRevoke.Location = new System.Drawing.Point(14, 108);
            this.btnRevoke.Margin = new System.Windows.Forms.Padding(2);
            this.btnRevoke.Name = "btnRevoke";
            this.btnRevoke.Size = new System.Drawing.Size(82, 49);
            this.btnRevoke.TabIndex = 3;
            this.btnRevoke.Text = "解除";
            this.btnRevoke.UseVisualStyleBackColor = true;
            this.btnRevoke.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "Entitlement ID :";
            // 
            // textEID
            // 
            this.textEID.Location = new System.Drawing.Point(102, 28);
            this.textEID.MaxLength = 40;
            this.textEID.Name = "textEID";
            this.textEID.Size = new System.Drawing.Size(234, 19);
            this.textEID.TabIndex = 1;
            this.textEID.TextChanged += new System.EventHandler(this.textEID_TextChanged);
            // 
            // textCustomerID
            // 
            this.textCustomerID.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.textCustomerID.Location = new System.Drawing.Point(102, 66);
            this.textCustomerID.MaxLength = 40;
            this.textCustomerID.Name = "textCustomerID";
            this.textCustomerID.Size = new System.Drawing.Size(234, 19);
            this.textCustomerID.TabIndex = 2;
            this.textCustomerID.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "Customer ID :";
            // 
            // textURL
            // 
            this.textURL.Location = new System.Drawing.Point(457, 368);
            this.textURL.MaxLength = 80;
            this.textURL.Name = "textURL";
            this.textURL.Size = new System.Drawing.Size(381, 19);
            this.textURL.TabIndex = 9;
            this.textURL.Text = "https://vendor.prod.sentinelcloud.example/ems";
            this.textURL.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(372, 375);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "Sentinel EMS :";
            this.label3.Visible = false;
            // 
            // textPort
            // 
            this.textPort.Location = new System.Drawing.Point(416, 342);
            this.textPort.MaxLength = 40;
            this.textPort.Name = "textPort";
            this.textPort.Size = new System.Drawing.Size(35, 19);
            this.textPort.TabIndex = 11;
            this.textPort.Text = "443";
            this.textPort.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(378, 345);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 12);
            this.label4.TabIndex = 10;
            this.label4.Text = "Port :";
            this.label4.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            this.toolStripStatusLabel1.Visible = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 165);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(354, 22);
            this.statusStrip1.TabIndex = 12;
            // 
            // btnActivate
            // 
            this.btnActivate.Enabled = false;
            this.btnActivate.Location = new System.Drawing.Point(134, 108);
            this.btnActivate.Margin = new System.Windows.Forms.Padding(2);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(95, 49);
            this.btnActivate.TabIndex = 0;
            this.btnActivate.Text = "登録";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnRegist_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(254, 108);
            this.button1.Margin = new System.Windows.Forms.Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(82, 49);
            this.button1.TabIndex = 5;
            this.button1.Text = "終了";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 187);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.textPort);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textURL);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textCustomerID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textEID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRevoke);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "セキュリティメンテナンスツール（ネットワーク用）";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
