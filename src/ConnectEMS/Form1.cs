/*
 * Activates and releases a network license for this workstation through an entitlement REST
 * server. The entitlement and activation IDs are kept in the machine registry, and license keys go
 * in lservrc files. On load, the form shows the machine lock code and reads the stored IDs. It
 * uses CheckNetworkLicense to confirm the entitlement is of network type, then enables either
 * registering or releasing. Registering posts a bulk activation, appends the returned keys through
 * createLicenseFile and records both IDs. Releasing gets a permission ticket, has revoke() turn it
 * into a revocation proof, submits that proof, blanks the registry values and strips matching
 * lines from the license manager's lservrc.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using com.sntl.licensing;
using Microsoft.Win32;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json.Linq;


namespace ConnectEMS
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The EMS_URL environment variable, when set, replaces the designer's default base URL.
        /// Every request URL is built by appending a path such as "entitlements/..." to
        /// textURL.Text, so a replacement value needs its trailing slash.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            textURL.Text = Environment.GetEnvironmentVariable("EMS_URL") ?? textURL.Text;
        }

        protected String sessionId = String.Empty;

        /// <summary>
        /// Appends a block framed by marker lines to textBox1. The designer makes that box
        /// invisible, so this text is only seen if the box is shown.
        /// </summary>
        private void updateTextMessage(string testname, string message)
        {
            textBox1.AppendText(Environment.NewLine);
            textBox1.AppendText(Environment.NewLine);
            textBox1.AppendText("********~~Test: " + testname + "~~********");
            textBox1.AppendText(Environment.NewLine);
            textBox1.AppendText(message);
            textBox1.AppendText(Environment.NewLine);
            textBox1.AppendText("************************************************");
            textBox1.AppendText(Environment.NewLine);
        }


        /// <summary>
        /// Turns the permission ticket written by btnDelete_Click into a revocation ticket, passing
        /// data between the two methods through files in the current working directory. It
        /// Base64-encodes the raw bytes of "permissionTkt" for the licensing library, decodes the
        /// returned Base64 into "revocation_tkt", and writes an SMUtils.ByteToIntString form of
        /// those bytes to "revocationTkt". Any exception shows a dialog and gives false; true means
        /// every step finished.
        /// </summary>
        public bool revoke()
        {

            try
            {

                string contactServer = "localhost";
                // The relative name resolves against the working directory, not
                // Application.StartupPath. It therefore finds the file only if btnDelete_Click
                // wrote it from the same working directory.
                FileStream fileH = new FileStream("permissionTkt", FileMode.Open, FileAccess.Read);
                long fileLength = fileH.Length;
                // The buffer is sized from the file length cast to int, and the whole file is read
                // in one call.
                byte[] byteArray = new byte[(int)fileLength];
                fileH.Read(byteArray, 0, (int)fileLength);
                fileH.Close();

                string permissionTkt = Convert.ToBase64String(byteArray);

                // Set Activation Context
                com.sntl.licensing.Attribute fingerPrintAppAttr = new com.sntl.licensing.Attribute();
                // The application context talks to the license manager on this machine. The second
                // attribute's value permits terminal and RDP sessions, so the release step can run
                // over a remote desktop.
                fingerPrintAppAttr.set("appcontext_contact_server", contactServer);
                fingerPrintAppAttr.set("appcontext_control_remote_session", "allow-terminal-allow-rdp");
                com.sntl.licensing.ApplicationContext fingerPrintAppContext = new com.sntl.licensing.ApplicationContext(fingerPrintAppAttr);

                // Issue Revocation Ticket and Export
                String revocationTkt = fingerPrintAppContext.install(permissionTkt, null);
                // The library returns the revocation ticket as Base64 text; decoding gives the raw
                // bytes stored in revocation_tkt.
                byteArray = Convert.FromBase64String(revocationTkt);
                FileStream fileRev = new FileStream("revocation_tkt", FileMode.Create);
                fileRev.Write(byteArray, 0, byteArray.Length);
                fileRev.Close();

                // The bytes just written are read back and converted with SMUtils.ByteToIntString.
                // The resulting text in revocationTkt is what btnDelete_Click later reads and
                // submits as the revocation token.
                FileStream file = new FileStream("revocation_tkt", FileMode.Open, FileAccess.Read);
                fileLength = file.Length;
                byte[] byteArray2 = new byte[(int)fileLength];
                file.Read(byteArray2, 0, (int)fileLength);
                file.Close();
                string revocationTktInt = SMUtils.ByteToIntString(byteArray2);
                System.IO.File.WriteAllText("revocationTkt", revocationTktInt);


            }

            catch (LicensingException exception)
            {
                // For library errors, the message and the numeric status code are shown in two
                // separate dialogs.
                MessageBox.Show("API call fail with message:" + exception.Message, "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show("API call fail with error-code:" + exception.getStatusCode().ToString(), "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LicensingAPI.cleanup();
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("API call fail with message:" + e.Message, "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LicensingAPI.cleanup();
                return false;
            }
            finally
            {
                // The finally block runs on the success path too, so library resources are
                // released whether or not install succeeded.
                LicensingAPI.cleanup();
            }
            return true;
        }

        /// <summary>
        /// Picks the server mode from the files next to the executable. If any file matches
        /// sntlcloudp_configuration_*.xml, it returns 0 and labels the mode as cloud; otherwise it
        /// returns 1 and labels it on-premise. The status label is hidden by the designer, so this
        /// text is not visible by default.
        /// </summary>
        private int CheckStatus()
        {
            int nStatus = 0;    //0:cloud 1:On-premise

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Application.StartupPath);
            if (di.GetFiles("sntlcloudp_configuration_*.xml", SearchOption.TopDirectoryOnly).Length != 0)
            {
                nStatus = 0;
                toolStripStatusLabel1.Text = "Cloud Serverd - Leased Mode";
            }
            else
            {
                nStatus = 1;
                toolStripStatusLabel1.Text = "On-Premise Mode";
            }

            return nStatus;

        }

        /// <summary>
        /// GETs the entitlement and walks product keys, then their features, then each feature's
        /// license-model attributes. The first LICENSE_TYPE attribute with value "1" gives false
        /// and one with "0" gives true; any other value is skipped and the walk continues. If
        /// nothing matches, or the request or parsing throws, the result is false. Form1_Load
        /// treats an unreachable server the same as a standalone license.
        /// </summary>
        private bool CheckNetworkLicense(string eid)
        {

            String Authentication_Key_Name = "eId";
            String Authentication_Key_Value = eid;

            // The entitlement ID serves both as the URL path segment and as the basic-auth
            // password, with "eId" as the user name.
            var client1 = new RestClient(textURL.Text + "entitlements/eId=" + eid);
            client1.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            var request1 = new RestRequest("", Method.GET);
            request1.AddHeader("Content-type", @"application/json");
            request1.AddHeader("Accept", @"application/json");

	        try
            {
                // Access through dynamic has no compile-time checks. A response missing any
                // property on this path fails at run time and ends in the catch below, which only
                // writes to the console.
                dynamic jsonresponse1 = JObject.Parse(client1.Execute(request1).Content);
                foreach (dynamic productKey in jsonresponse1.entitlement.productKeys.productKey)
                {
                    foreach (dynamic feature in productKey.item.itemProduct.itemProductFeatures.itemProductFeature)
                    {
                        foreach (dynamic attribute in feature.itemFeatureLicenseModel.attributes.attribute)
                        {

                            if (attribute.name == "LICENSE_TYPE")
                            {
                                if (attribute.value == "1")
                                {
                                    return false;

                                }
                                else if (attribute.value == "0")
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("{0} ", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The lock code is filled in before the registry is read, so it shows even when no
        /// entitlement is stored. Assigning textEID.Text raises textEID_TextChanged. For a
        /// 36-character ID, that handler queries the server, fills the customer name and enables
        /// registering. The checks below then set the final button states.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            CheckStatus();

            MachineLockCode lockCode = new MachineLockCode();
            // textLockCode is the value that btnRegist_Click later sends as PRIMARY_1_INFO, though
            // that method recomputes it rather than reading this box.
            textLockCode.Text = lockCode.getLockCode();

            RegistryKey rkApp = Registry.LocalMachine.OpenSubKey("Software\\Sybelix\\MDrafLT\\2025\\General", false); //2025
            // Without the registry key, both buttons keep the disabled state set by the designer.
            // Typing an ID then drives them through textEID_TextChanged.
            if (rkApp == null) return;

            // A missing NETEID value makes GetValue return null, and a TextBox stores a null Text
            // as an empty string. That case falls into the else branch below.
            textEID.Text = (string)rkApp.GetValue("NETEID");
            string aid = (string)rkApp.GetValue("NETAID");
            rkApp.Close();

            if (textEID.Text.Length > 0)
            {
                // A standalone entitlement, or a failed server check, shows the warning and closes
                // the form from inside Load.
                if (!CheckNetworkLicense(textEID.Text))
                {
                    MessageBox.Show("ライセンスファイルはスタンドアロン用です。\n本プログラムはネットワークライセンス用（LMTNet.exe）です。\nスタンドアロンライセンス用のプログラム（LMTStd.exe）をお使いください。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Close();
                    return;

                }

                // A stored activation ID means this machine is already activated, so only release
                // is offered; an empty one allows registering. After a release,
                // unregistOneVersionLicense leaves both values as empty strings.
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
            else
            {
                btnActivate.Enabled = false;
                btnRevoke.Enabled = false;
            }

            btnActivate.Focus();
        }

        /// <summary>
        /// Appends license keys to the lservrc file in the executable's folder, written in
        /// Shift_JIS. A missing file is first created holding one empty line. Then the first
        /// licenseCnt entries of licensestring are written, one per line, followed by "#AID=" and
        /// the activation ID, which getAidfromLicense searches for. For example, keys {"K1","K2"},
        /// count 2 and aid "A7" append the lines K1, K2 and #AID=A7. licenseCnt larger than the
        /// array length throws IndexOutOfRangeException.
        /// </summary>
        private void createLicenseFile(string[] licensestring, int licenseCnt, string aid)
        {
            Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

            string lservfile = Application.StartupPath + @"\lservrc";
            if(!System.IO.File.Exists(lservfile)){

                StreamWriter sw = new StreamWriter(lservfile, false, sjisEnc);
                sw.WriteLine("");
                sw.Close();
        
            }
            StreamWriter sw2 = new StreamWriter(lservfile, true, sjisEnc);

            for (int i = 0; i < licenseCnt; i++)
            {
                sw2.WriteLine(licensestring[i]);
            }
            sw2.Write("#AID=");
            sw2.WriteLine(aid);
            sw2.Close();

        }

        /// <summary>
        /// Returns the text after "AID=" on the first line of the startup-folder lservrc that
        /// contains it, or "" when no line does. For "#AID=A7", IndexOf gives 1, the start is 5 and
        /// the result is "A7". Any earlier line containing "AID=" would be matched first. The
        /// StreamReader constructor throws if the file does not exist.
        /// </summary>
        private string getAidfromLicense()
        {
            string aid = "";

            string line = "";

            StreamReader readFile = new StreamReader(Application.StartupPath + @"\lservrc");
            while ((line = readFile.ReadLine()) != null)
            {
                int intpos = line.IndexOf("AID=");
                if (intpos >= 0)
                {
                    int startpos = intpos + 4;
                    aid = line.Substring(startpos);
                    break;
                }
            }
            readFile.Close();

            return aid;
        }

        /// <summary>
        /// Registers this machine. First it GETs the entitlement to take the product key ID,
        /// customer ID and PRIMARY_1_CRITERIA value, and to reject standalone licenses. Then it
        /// POSTs a bulk activation carrying the machine lock code. Each returned activation's keys
        /// are appended to lservrc, and on success NETEID and NETAID are saved under the 2025
        /// registry key before the form closes. A failed activation writes a log under
        /// LocalApplicationData and leaves the registry untouched.
        /// </summary>
        private void btnRegist_Click(object sender, EventArgs e)
        {
            string eid = textEID.Text;
            // textCustomerID holds the customer name shown by textEID_TextChanged. Inside the loop
            // this is replaced by the product key's id, and that id is what is sent as customerId.
            string customerid = textCustomerID.Text;
            string pkid = "";
            string value = "";

            String Authentication_Key_Name = "eId";
            String Authentication_Key_Value = eid;

            var client1 = new RestClient(textURL.Text + "entitlements/eId=" + eid);
            client1.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            var request1 = new RestRequest("", Method.GET);
            request1.AddHeader("Content-type", @"application/json");
            request1.AddHeader("Accept", @"application/json");



            try
            {
                dynamic jsonresponse1 = JObject.Parse(client1.Execute(request1).Content);
                bool networkLicense = false;
                foreach (dynamic productKey in jsonresponse1.entitlement.productKeys.productKey)
                {
                    // pkid and customerid are set before the type check, so they come from the
                    // product key where the loop stops. That is the first key with a network-type
                    // feature, or the last key if none has one.
                    pkid = productKey.pkId;
                    customerid = productKey.id;
                    foreach (dynamic feature in productKey.item.itemProduct.itemProductFeatures.itemProductFeature)
                    {
                        foreach (dynamic attribute in feature.itemFeatureLicenseModel.attributes.attribute)
                        {

                            if (attribute.name == "LICENSE_TYPE")
                            {
                                if (attribute.value == "1")
                                {
                                    MessageBox.Show("御購入されたライセンスはスタンドアロン用です。\n本プログラムはネットワークライセンス用（LMTNet.exe）です。\nスタンドアロンライセンス用のプログラム（LMTStd.exe）をお使いください。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    Close();
                                    return;
                                }
                                else if (attribute.value == "0")
                                {
                                    // This break only leaves the attribute loop; the two flag
                                    // checks below leave the feature and product-key loops.
                                    networkLicense = true;
                                    break;
                                }
                            }
                        }
                        if (networkLicense) break;
                    }
                    if (networkLicense) break;
                }
                // Only the inner loop breaks. With several product keys, value ends up from the
                // last key that has a PRIMARY_1_CRITERIA activation attribute.
                foreach (dynamic productKey in jsonresponse1.entitlement.productKeys.productKey)
                {
                    foreach (dynamic attribute in productKey.activationAttributes.activationAttribute)
                    {
                        if (attribute.name == "PRIMARY_1_CRITERIA")
                        {
                            value = attribute.value;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here only reach the console. Activation still proceeds with whatever
                // pkid, customerid and value were set, which may be empty strings.
                System.Console.WriteLine("{0} ", ex.Message);
            }


            MachineLockCode lockc = new MachineLockCode();
            string lockcode = lockc.getLockCode();

            var client = new RestClient(textURL.Text + "activations/bulkActivate");
            client.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            var request = new RestRequest("", Method.POST);
            request.AddHeader("Content-type", @"application/json");
            request.AddHeader("Accept", @"application/json");

            // The request asks for a LOCKING activation. It passes the criterion value under
            // PRIMARY_1_CRITERIA and this machine's lock code under PRIMARY_1_INFO with
            // checkUnique "true", and sets createLicense and sendNotification to "false".
            request.AddJsonBody(new
            {
                activation = new
                {
                    basic = new
                    {
                        notification = new
                        {
                            sendNotification = "false"
                        }
                    },
                    composite = new
                    {
                        productKey = new
                        {
                            entitlementItemId = "1",
                            pkId = pkid,
                            customerId = customerid
                        }
                    },
                    additional = new
                    {
                        obtypLicensing = new
                        {
                            activationRequestType = "LOCKING",
                            activationAttribute = "PRIMARY_1_CRITERIA",
                            value = value,
                            bulkActivation = "true",
                            createLicense = "false",
                            activationAttributeCollection = new
                            {
                                activationAttribute = "PRIMARY_1_INFO",
                                value = lockcode,
                                create = "false",
                                checkUnique = "true"
                            }
                        }
                    }
                }
            });

            // intCnt is passed on as the count of keys to write, so createLicenseFile writes
            // intCnt lines from licenseKeys.
            int intCnt = 0;
            string aid = "";
            try
            {
                // aid is overwritten for each activation, so the registry later receives the last
                // activation's ID.
                dynamic jsonresponse = JObject.Parse(client.Execute(request).Content);
                foreach (dynamic activation in jsonresponse.activations.activation)
                {
                    aid = activation.aId;
                    foreach (dynamic licenseKey in activation.licenseKeys.licenseKey)
                    {
                        intCnt++;
                    }

                    string[] licenseKeys = new string[intCnt];
                    int i = 0;
                    foreach (dynamic licenseKey in activation.licenseKeys.licenseKey)
                    {
                        licenseKeys[i] = licenseKey.key;
                        i += 1;
                    }

                    // Each activation's keys go to createLicenseFile as a separate append, each
                    // followed by its own #AID= line.
                    createLicenseFile(licenseKeys, intCnt, aid);

                }
            }
            catch (Exception ex)
            {
                // The log file name uses the current time to the second. Failures in different
                // seconds get separate files, while writes within one second append to the same
                // file.
                DateTime dtNow = DateTime.Now;

                string errorFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mutoh\Lt_License_Log";
                if (!Directory.Exists(errorFileFolder))
                {
                    Directory.CreateDirectory(errorFileFolder);
                }

                string errorFileName = errorFileFolder + @"\License_Error_Net_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss EID：") + textEID.Text + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss ErrorMessage：") + ex.Message + Environment.NewLine);
                System.Console.WriteLine("{0} ", ex.Message);
                MessageBox.Show("登録IDの作成に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // CreateSubKey opens the key for writing or creates it. Writing under
            // HKEY_LOCAL_MACHINE needs administrator rights, and an error here is not caught.
            RegistryKey rkApp = Registry.LocalMachine.CreateSubKey("Software\\Sybelix\\MDrafLT\\2025\\General"); //2025
            rkApp.SetValue("NETEID", textEID.Text);
            rkApp.SetValue("NETAID", aid);
            rkApp.Close();

            // This goes to the hidden textBox1 through updateTextMessage.
            updateTextMessage("Regist Fingerprint", "Complete Activation!");

            MessageBox.Show("ネットワークライセンスの登録を終了しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        /// <summary>
        /// Sets NETEID and NETAID to empty strings under the given version's key and skips versions
        /// whose key is absent. The values stay present but empty, which Form1_Load treats as no
        /// stored entitlement.
        /// </summary>
        private void unregistOneVersionLicense(string version)
        {
            string regpath = "Software\\Sybelix\\MDrafLT\\" + version + @"\General";
            RegistryKey rkApp = Registry.LocalMachine.OpenSubKey(regpath, true);
            if (rkApp != null)
            {
                rkApp.SetValue("NETEID", "", RegistryValueKind.String);
                rkApp.SetValue("NETAID", "", RegistryValueKind.String);
                rkApp.Close();
            }

        }

        /// <summary>
        /// Releases the activation. The activation ID comes from the server, then the registry,
        /// then the startup-folder lservrc. A permission ticket is requested and written for
        /// revoke(), and the revocation ticket that revoke() produces is submitted as proof. Only
        /// after the server answers "OK" are registry values cleared and lservrc filtered. Each
        /// failure point logs under LocalApplicationData, shows an error and returns before any
        /// local state changes.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            string eid = textEID.Text;

            String Authentication_Key_Name = "eId";
            String Authentication_Key_Value = eid;


            var client = new RestClient(textURL.Text + "activations");
            client.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            var request = new RestRequest("", Method.GET);
            request.AddHeader("Content-type", @"application/json");
            request.AddHeader("Accept", @"application/json");

            string aId = "";

            try
            {
                dynamic jsonresponse = JObject.Parse(client.Execute(request).Content);
                foreach (dynamic activation in jsonresponse.activations.activation)
                {
                    // The first activation whose state is "ACTIVATED" is taken, and the loop stops
                    // there.
                    if (activation.state == "ACTIVATED")
                    {
                        aId = activation.aId;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("{0} ", ex.Message);

            }
            // When the server gave no ID, the stored NETAID is used; without the registry key the
            // method returns silently.
            if(aId == ""){
                RegistryKey rkApp = Registry.LocalMachine.OpenSubKey("Software\\Sybelix\\MDrafLT\\2025\\General", false); //2025
                if (rkApp == null)
                {
                    return;
                }
                aId = (string)rkApp.GetValue("NETAID");
                rkApp.Close();
            }

            // A last fallback reads the #AID= line that createLicenseFile wrote.
            if (aId.Length == 0) {
                aId = getAidfromLicense();
            }

            client = new RestClient(textURL.Text + "activations/aId=" + aId + "/generatePermissionTickets");
            client.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            request = new RestRequest("", Method.POST);
            request.AddHeader("Content-type", @"application/json");
            request.AddHeader("content-type", "undefined");
            request.AddHeader("Accept", @"application/json");

            string IntString = "";
            try
            {
                dynamic jsonresponse = JObject.Parse(client.Execute(request).Content);
                System.Console.WriteLine(" ");
                // Each entry overwrites IntString, so the last permission ticket in the response
                // is the one used.
                foreach (dynamic permissionTicket in jsonresponse.revocation.permissionTickets)
                {
                    IntString = permissionTicket.Value;
                }
            }
            catch (Exception ex)
            {
                DateTime dtNow = DateTime.Now;

                string errorFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mutoh\Lt_License_Log";
                if (!Directory.Exists(errorFileFolder))
                {
                    Directory.CreateDirectory(errorFileFolder);
                }

                string errorFileName = errorFileFolder + @"\License_Error_Net_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss EID：") + textEID.Text + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss AID：") + aId + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss ErrorMessage：") + ex.Message + Environment.NewLine);
                System.Console.WriteLine("{0} ", ex.Message);
                MessageBox.Show("permissionTicetの取得に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;

            }
            // The first and last characters of the ticket text are dropped before
            // SMUtils.IntStringToByte converts it; a 10-character string keeps its characters 1
            // through 8. The bytes go to "permissionTkt" in the working directory, where revoke()
            // reads them.
            byte[] permission = SMUtils.IntStringToByte(IntString.Substring(1, IntString.Length - 2));
            File.WriteAllBytes("permissionTkt", permission);


            // revoke() has already shown the exception in a dialog, so this log records a fixed
            // content line instead of the exception text.
            if (!revoke())
            {
                DateTime dtNow = DateTime.Now;

                string errorFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mutoh\Lt_License_Log";
                if (!Directory.Exists(errorFileFolder))
                {
                    Directory.CreateDirectory(errorFileFolder);
                }

                string errorFileName = errorFileFolder + @"\License_Error_Net_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss EID：") + textEID.Text + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss AID：") + aId + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss Content：") + "210143:Failure in accessing the license or persistence store." + Environment.NewLine);
                MessageBox.Show("ライセンスの解除に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;


            }

            // revocationTkt is the text file written at the end of revoke().
            string revokeTicket = File.ReadAllText("revocationTkt");

            client = new RestClient(textURL.Text + "activations/aId=" + aId + "/submitRevokeProofs");
            client.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

            request = new RestRequest("", Method.POST);
            request.AddHeader("Content-type", @"application/json");
            request.AddHeader("Accept", @"application/json");
            request.AddJsonBody(new { revocationProofs = new { revocationProof = new { revocationToken = revokeTicket } } });

            try
            {
                IRestResponse response = client.Execute(request);
                // Success is judged by the status description text being exactly "OK", not by the
                // numeric status code.
                if (response.StatusDescription != "OK")
                {
                    DateTime dtNow = DateTime.Now;

                    string errorFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mutoh\Lt_License_Log";
                    if (!Directory.Exists(errorFileFolder))
                    {
                        Directory.CreateDirectory(errorFileFolder);
                    }

                    string errorFileName = errorFileFolder + @"\License_Error_Net_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                    File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss EID：") + textEID.Text + Environment.NewLine);
                    File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss AID：") + aId + Environment.NewLine);
                    File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss Content：") + response.Content + Environment.NewLine);
                    MessageBox.Show("ライセンスの解除に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                {
                    System.Console.WriteLine(" ");
                }
            }
            catch (Exception ex)
            {

                DateTime dtNow = DateTime.Now;

                string errorFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mutoh\Lt_License_Log";
                if (!Directory.Exists(errorFileFolder))
                {
                    Directory.CreateDirectory(errorFileFolder);
                }

                string errorFileName = errorFileFolder + @"\License_Error_Net_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss EID：") + textEID.Text + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss AID：") + aId + Environment.NewLine);
                File.AppendAllText(errorFileName, dtNow.ToString("yyyy/MM/dd HH:mm:ss ErrorMessage：") + ex.Message + Environment.NewLine);
                System.Console.WriteLine("{0} ", ex.Message);
                MessageBox.Show("ライセンスの解除に失敗しました。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;

            }

            // Clears the stored IDs for every version year from 2016 through 2025, so an
            // entitlement recorded under any of them no longer appears stored.
            unregistOneVersionLicense("2016"); //2016
            unregistOneVersionLicense("2017"); //2017
            unregistOneVersionLicense("2018"); //2018
            unregistOneVersionLicense("2019"); //2019
            unregistOneVersionLicense("2020"); //2020
            unregistOneVersionLicense("2021"); //2021
            unregistOneVersionLicense("2022"); //2022
            unregistOneVersionLicense("2023"); //2023
            unregistOneVersionLicense("2024"); //2024
            unregistOneVersionLicense("2025"); //2025



            // This lservrc is the license manager's file under the common program files folder,
            // not the startup-folder file that createLicenseFile writes.
            string lservfile = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Thales\Sentinel RMS License Manager\WinNT\lservrc";
            if (System.IO.File.Exists(lservfile))
            {
                string line;
                StreamReader reader = new StreamReader(lservfile, Encoding.GetEncoding("Shift_JIS"));
                String tempPath = System.IO.Path.GetTempFileName();
                System.IO.StreamWriter outputWriter = new System.IO.StreamWriter(tempPath, false, Encoding.GetEncoding("Shift_JIS"));
                // Every line is copied except those matching "MDLT20..N" (any two characters, so
                // "MDLT2025N" matches), those containing "SpiritLTNetwork", and those containing
                // the activation ID.
                while (reader.Peek() > -1)
                {
                    line = reader.ReadLine();
                    if (System.Text.RegularExpressions.Regex.IsMatch(line, "MDLT20..N", System.Text.RegularExpressions.RegexOptions.Singleline))
                    {
                        //Nop
                    }
                    else if (line.Contains("SpiritLTNetwork"))
                    {
                        //Nop
                    }
                    else if (line.Contains(aId))
                    {
                        //Nop
                    }
                    else
                    {
                        outputWriter.WriteLine(line);
                    }

                }
                // The reader is closed before File.Copy overwrites lservrc with the filtered temp
                // file, which is then deleted.
                reader.Close();

                outputWriter.Close();
                System.IO.File.Copy(tempPath, lservfile, true);
                System.IO.File.Delete(tempPath);

            }


            MessageBox.Show("ライセンスの解除を終了しました。本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Information);

            Close();

        }

        /// <summary>
        /// Only at exactly 36 characters does the handler query the server and show the
        /// entitlement's customer name, enabling registering once that succeeds. A failed query
        /// shows an error and returns with registering still disabled. Any other length clears the
        /// customer name and disables both buttons, including release, so editing an ID loaded by
        /// Form1_Load removes the release option.
        /// </summary>
        private void textEID_TextChanged(object sender, EventArgs e)
        {

            if (textEID.Text.Length == 36)
            {

                string eid = textEID.Text;

                String Authentication_Key_Name = "eId";
                String Authentication_Key_Value = eid;

                var client = new RestClient(textURL.Text + "entitlements/eId=" + textEID.Text);
                client.Authenticator = new HttpBasicAuthenticator(Authentication_Key_Name, Authentication_Key_Value);

                var request = new RestRequest("", Method.GET);
                request.AddHeader("Content-type", @"application/json");
                request.AddHeader("Accept", @"application/json");
                try
                {
                    dynamic jsonresponse = JObject.Parse(client.Execute(request).Content);
                    textCustomerID.Text = jsonresponse.entitlement.customer.name;
                }
                catch (Exception)
                {
                    MessageBox.Show("EMSサーバーに接続できません。ネットワーク環境をご確認ください。\n本プログラムを終了します。", "ライセンスメンテナンスツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                btnActivate.Enabled = true;
            }
            else
            {
                textCustomerID.Text = "";
                btnActivate.Enabled = false;
                btnRevoke.Enabled = false;
            }

        }

        /// <summary>
        /// Closes the form without changing registry or license files.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
