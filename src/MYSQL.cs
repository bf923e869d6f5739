/*
 * Holds the WinForms client's shared helpers in one class. Static properties keep session values
 * such as the connection string, host selector and user, and the other methods read them. Each
 * database helper opens a SqlConnection from Conn01 for that call and turns any exception into a
 * fallback value instead of throwing. The HTTP helpers pick one of two hosts by Conn02, read a
 * JSON reply and check its success field; the SMS senders also show a message box that a Forms
 * timer closes by caption. Other members export a DataGridView to Excel through COM, style grids,
 * compare strings, and fingerprint an image held by an instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;

namespace brivatro
{
    /// <summary>
    /// Instances are needed only for the message-box timer and for image fingerprinting, which
    /// keeps the loaded image in SourceImg; everything else is static and shares the static fields
    /// below.
    /// </summary>
    class MYSQL
    {
        /// <summary>
        /// Flag bits for AnimateWindow's dwflag, combined with bitwise OR; for example AW_SLIDE |
        /// AW_HOR_POSITIVE gives 0x00040001.
        /// </summary>
        public const Int32 AW_HOR_POSITIVE = 0X00000001;
        public const Int32 AW_HOR_NEGATIVE = 0X00000002;
        public const Int32 AW_VER_POSITIVE = 0X00000004;
        public const Int32 AW_VER_NEGATIVE = 0X00000008;
        public const Int32 AW_CENTER = 0X00000010;
        public const Int32 AW_HIDE = 0X00010000;
        public const Int32 AW_ACTIVATE = 0X00020000;
        public const Int32 AW_SLIDE = 0X00040000;
        public const Int32 AW_BLEND = 0X00080000;
        /// <summary>
        /// Message that KillMessageBox posts to the found window to ask it to close.
        /// </summary>
        public const Int32 WM_CLOSE = 0x0010;
        
       

        /// <summary>
        /// Native window animation; the class only declares it and passes the flags above straight
        /// through.
        /// </summary>
        [DllImport("user32")]
        public static extern bool
  AnimateWindow(IntPtr whnd, int dwtime, int dwflag);

        #region 动态关闭MessageBox消息框方法

   /// <summary>
   /// With a null class name, FindWindow matches by window caption alone and returns IntPtr.Zero
   /// when no window has that caption.
   /// </summary>
   [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// PostMessage queues the message and returns at once, so closing does not wait on the
        /// target window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Must be called before MessageBox.Show, because Show blocks until the box closes. The
        /// Forms timer ticks through the UI thread's message loop, which the modal box keeps
        /// pumping, so the tick fires about 3000 ms later while the box is still up.
        /// </summary>
        public void StartKiller()/////动态关闭MessageBox消息框方法
        {
            Timer t = new Timer();
            t.Enabled = true;
            t.Interval = 3000;
            t.Tick += new EventHandler(Timer_Tick);
            t.Start();
        }

        /// <summary>
        /// Runs once: it tries the close and then stops its own timer, so each StartKiller call
        /// gives exactly one close attempt.
        /// </summary>
        public void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((Timer)sender).Stop();
        }

        public void KillMessageBox()
        {
            // Only a window whose caption is exactly 提示 is found; when several match, one of them
            // is closed per tick.
            IntPtr ptrWnd = FindWindow(null, "提示");        // find window by caption 
            if (ptrWnd != IntPtr.Zero)
                PostMessage(ptrWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        #endregion
        /// <summary>
        /// Connection string used by every database helper below; it must be set before any of them
        /// is called.
        /// </summary>
        private static string conn01;
        /// <summary>
        /// Host selector for the HTTP helpers: 1 and 2 choose one of two servers, and any other
        /// value leaves the URL empty, so the request throws and the helper takes its catch path.
        /// </summary>
        private static int conn02;
       
        public static string Conn01
        {
            get { return conn01; }
            set { conn01 = value; }
        }

        public static int Conn02
        {
            get { return conn02; }
            set { conn02 = value; }
        }


        /// <summary>
        /// Reports whether the machine has any connection; GetNetConStatus uses only the return
        /// value and ignores dwFlag.
        /// </summary>
        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);//判断网络连接状态的函数 
        private const int INTERNET_CONNECTION_MODEM = 1;                                     //判断网络连接状态的常量 
        private const int INTERNET_CONNECTION_LAN = 2;                                       //判断网络连接状态的常量   




        #region 判断平板是否在汇议时间内(客户端作用)

        /* 说  明：判断平板是否在汇议时间内(客户端作用)
         **/

        public static int ZT()
        {
            // Each bound is today's date text plus a fixed time, parsed back, so the check relies
            // on Convert.ToDateTime reading the current culture's short date format. The windows
            // are 07:40–12:00 and 14:10–18:50 with bounds included: 12:00:00 gives 1, 13:00 gives
            // 0.
            DateTime dtm = DateTime.Now;

            String time1 = DateTime.Now.ToShortDateString() + " 07:40:00";
            String time2 = DateTime.Now.ToShortDateString() + " 12:00:00";
            String time3 = DateTime.Now.ToShortDateString() + " 14:10:00";
            String time4 = DateTime.Now.ToShortDateString() + " 18:50:00"; 

            if ((Convert.ToDateTime(time1) <= dtm && Convert.ToDateTime(time2) >= dtm) || (Convert.ToDateTime(time3) <= dtm && Convert.ToDateTime(time4) >= dtm))
            {
                return 1;  //在范围内
            }
            else
                return 0;   //不在范围内
        }
        #endregion

        #region 判断当前客户端是否拥有某功能权限(服务端)

        /* 说  明：1.判断是否拥有某一功能权限
         *         2.1=有权限  0=没有权限           
         **/

        public static int QX(string CSname)
        {
            // Any failure (connection, query, MD5MY.Decode or date parsing) lands in the catch and
            // counts as no permission.
            try
            {

                // Parameterised on UserID and CSname; if several rows match, ExecuteScalar uses
                // only the first column of the first row.
                string TSQL = "SELECT   Endtime   FROM   [dbo].[LYY_USERQX]  where   [FUserID]=@FUserID  and   CSname=@CSname";
                string endtime;
                using (SqlConnection aConn = new SqlConnection(Conn01))
                {
                    aConn.Open();
                    SqlCommand aComm = new SqlCommand(TSQL, aConn);
                    // CommandTimeout is in seconds, so 720 allows twelve minutes.
                    aComm.CommandTimeout = 720;
                    // Null values become empty strings, so a null UserID or CSname still supplies
                    // a value for its parameter.
                    aComm.Parameters.AddWithValue("@FUserID", UserID ?? string.Empty);
                    aComm.Parameters.AddWithValue("@CSname", CSname ?? string.Empty);
                    endtime = Convert.ToString(aComm.ExecuteScalar());
                }
                // The stored Endtime goes through MD5MY.Decode before parsing. The right lasts
                // through the end time itself, so an end time equal to now still returns 1.
                if (Convert.ToDateTime(MD5MY.Decode(endtime)) >= DateTime.Now)
                {
                    return 1;//有权限
                }
                else
                {
                    return 0; //没权限
                }
            }
            catch
            {
                return 0; //没权限
            }
        }
        #endregion

        #region 验证网络是否断开

        /* 说  明：验证网络是否断开，断开返回1
         **/

        public static int GetNetConStatus()
        {
            // Inverted sense: 1 means the API reported no connection, 0 means connected.
            int i = 0;
            int dwFlag = 0;
            if (!InternetGetConnectedState(ref dwFlag, 0))
            {
                i = 1;
            }
            return i;
        }
        #endregion



        #region Json序列化

        /* 说  明：序列化
         **/


        public static string Getjson(string Fuid)
        {
            // Only b and f vary: b is the caller's Fuid and f the current local time, which
            // Json.NET writes as an ISO 8601 date string; the other fields are constants.
            var B = new
            {
                a = 11,
                b = Fuid,
                c = "33"
                ,
                d = "44",
                e = "55",
                f = DateTime.Now
            };
            return JsonConvert.SerializeObject(B);


        }

        #endregion
        #region Json反序列化

        /* 说  明：Json反序列化
         **/


        public static string JXjson(string Fuid)
        {
            // Throws on text that is not a JSON object, since nothing here catches. Only top-level
            // properties are visited.
            JObject o = JObject.Parse(Fuid);
            string RUID = string.Empty;
            foreach (KeyValuePair<string, JToken> item in o)
            {
                // Each pair gets three leading spaces, so {"x":1,"y":"a"} gives "   x : 1   y :
                // a".
                RUID = RUID + "   " + string.Format("{0} : {1}", item.Key, item.Value); //输出键值对
            }

            return RUID;


        }
        #endregion

        #region 从数据库获取最新圆心坐标

        /* 说  明：从数据库根据地图ID获取指定ID的地图的圆心坐标
         **/

        public static DataTable LocationDT(int Fnumber)//根据地图ID获取指定ID的地图的圆心坐标
        {
            // The int map ID is concatenated into the SQL as digits. A failure comes back from dt
            // as an empty table with no columns rather than as an exception.
            return MYSQL.dt(@"SELECT [Location_X],[Location_Y]   FROM [dbo].[T_DSJ_DXPT_Location_config] where  ID=" + Fnumber);

        }

        #endregion

        #region 密文加密

        /* 说  明：实现密文加密方法
         **/         
        /// <summary>
        /// C# Sha1加密方法，可将传进来的数据以Sha1形式加密，并返回一个加密结果
        /// </summary>
        /// <param name="inputString">传入的字符串（string类型）</param>
        /// <returns>加密得到的结果字符如：e27337a8707e919576f50b1be2c7dc1f78d31048</returns>
        public static String StringToSHA1Hash(String inputString)
        {
            // The input is encoded as ASCII, so characters outside ASCII become '?' before
            // hashing.
            SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider();
            byte[] encryptedBytes = sha1Provider.ComputeHash(Encoding.ASCII.GetBytes(inputString));
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < encryptedBytes.Length; i++)
            {
                // x2 writes each of the 20 hash bytes as two lowercase hex digits, giving a
                // 40-character string.
                stringBuilder.AppendFormat("{0:x2}", encryptedBytes[i]);
            }
            return stringBuilder.ToString();
        }

        #endregion

        #region 第三方api接口传入AttrID获得图片数据

        /* 说  明：根据第三方api接口传入AttrID获得图片数据
         **/ 

        public static String GETimage(string AttrID)
        {
            // Every failure path returns null: an unknown Conn02, a network error, unparsable
            // JSON, or a missing success or message field.
            try
            {
                string url = "";
                if (MYSQL.Conn02 == 1)
                {
                    // Only the host differs between the two URLs; AttrID is appended as given.
                    url = "http://203.0.113.10:70/V5.0/json/FarmerRecords/sms.asmx/GetImgUrlByAttrID?AttrID=" + AttrID + "&Sign=SIGN_PLACEHOLDER";
                }
                if (MYSQL.Conn02 == 2)
                    url = "http://203.0.113.20:70/V5.0/json/FarmerRecords/sms.asmx/GetImgUrlByAttrID?AttrID=" + AttrID + "&Sign=SIGN_PLACEHOLDER";


                // With an unknown Conn02 the URL is empty and Create throws, which the catch turns
                // into null.
                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";

                WebResponse response = request.GetResponse();
                // 获取响应流
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);

                string return_str = reader.ReadToEnd();
                // The cast assumes the reply is a JSON object; an array or bare value throws and
                // is caught.
                JObject o = (JObject)JsonConvert.DeserializeObject(return_str);

                // o["success"] is null when the field is missing, and calling ToString on it
                // throws into the catch.
                string success = o["success"].ToString();
                string message = o["message"].ToString();

                reader.Close();
                response.Close();
                // Compared as text: only the exact text false counts as failure, and any other
                // value returns the message field.
                if (success == "false")
                {
                    return null;
                }
                else
                {
                    return message;

                }

            }
            catch (Exception)
            {
                return null;
            }

        }


        #endregion

        #region 根据手机号连接短信接口发送验证码信息

        /* 说  明：根据客户第三方api接口传入手机号及message信息进行短信发送
         **/

        public static void XXTZ(string phone, string Message)
        {
            // The result goes only to the user: success and failure each open a box, exceptions
            // show their message, and nothing is returned.
            try
            {
            string   url ="";
            if (MYSQL.Conn02 == 1)
            {
                // Phone and message are percent-encoded, so spaces, '&' and non-ASCII text survive
                // in the query string.
                url = "http://203.0.113.10:70/V5.0/json/FarmerRecords/Sms.asmx/SendMessage?User=SMS_USER_PLACEHOLDER&Password=SMS_PASSWORD_PLACEHOLDER&Mobile=" + Uri.EscapeDataString(phone) + "&Message=" + Uri.EscapeDataString(Message);
                 }
            if (MYSQL.Conn02 == 2)
                url =
                    "http://203.0.113.20:70/V5.0/json/FarmerRecords/Sms.asmx/SendMessage?User=SMS_USER_PLACEHOLDER&Password=SMS_PASSWORD_PLACEHOLDER&Mobile=" + Uri.EscapeDataString(phone) + "&Message=" + Uri.EscapeDataString(Message);


                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";

                WebResponse response = request.GetResponse();

                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);

                string return_str = reader.ReadToEnd();
                JObject o = (JObject)JsonConvert.DeserializeObject(return_str);

                string success = o["success"].ToString();
                string message = o["message"].ToString();

                // 释放资源 
                reader.Close();
                response.Close();
                if (success == "false")
                {
                    // A fresh instance only carries the timer; StartKiller runs before Show
                    // because Show blocks.
                    MYSQL aw = new MYSQL();
                    aw.StartKiller();
                    MessageBox.Show("信息发送失败！         \r\n错误提示：" + message, "信息发送提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MYSQL aw = new MYSQL();
                    aw.StartKiller();
                    // This box's caption is 提示, the one KillMessageBox looks for, so it closes
                    // after about three seconds.
                    MessageBox.Show("信息发送成功！             \r\n信息内容：" + Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
               
            }
            catch (Exception ex)
            {
                // Exceptions are shown without starting the timer, so this box waits for the user
                // to close it.
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        #endregion


        #region 根据手机号连接短信接口发送验证码信息

        /* 说  明：定制化调用的第三方接口函数功能，传入手机号 ，message 成功or失败都进行反馈 
         **/

        public static string RTXXTZ(string phone,string Message)
        {
            // Sends the same request as XXTZ, but also returns the outcome as text: 发送成功, or 发送失败,
            // followed by the server's or the exception's message, so callers can log it or branch
            // on it.
            try
            {

                string url = "";
                if (MYSQL.Conn02 == 1)
                {
                    url = "http://203.0.113.10:70/V5.0/json/FarmerRecords/Sms.asmx/SendMessage?User=SMS_USER_PLACEHOLDER&Password=SMS_PASSWORD_PLACEHOLDER&Mobile=" + Uri.EscapeDataString(phone) + "&Message=" + Uri.EscapeDataString(Message);
                }
                if (MYSQL.Conn02 == 2)
                    url =
                        "http://203.0.113.20:70/V5.0/json/FarmerRecords/Sms.asmx/SendMessage?User=SMS_USER_PLACEHOLDER&Password=SMS_PASSWORD_PLACEHOLDER&Mobile=" + Uri.EscapeDataString(phone) + "&Message=" + Uri.EscapeDataString(Message);




                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";

                WebResponse response = request.GetResponse();
                // 获取响应流
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);

                string return_str = reader.ReadToEnd();
                JObject o = (JObject)JsonConvert.DeserializeObject(return_str);

                string success = o["success"].ToString();
                string message = o["message"].ToString();

                // 释放资源 
                reader.Close();
                response.Close();
               

                if (success == "false")
                {
                    MYSQL aw = new MYSQL();
                    aw.StartKiller();

                    MessageBox.Show("信息发送失败！         \r\n错误提示：" + message, "信息发送提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return "发送失败," + message;
                }
                else
                {
                    MYSQL aw = new MYSQL();
                    aw.StartKiller();

                    MessageBox.Show("信息发送成功！             \r\n信息内容：" + Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.None);
                    return "发送成功," +message;//返回值
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return "发送失败,"+ex.Message;

            }
        }

        #endregion





        #region 清空程序的所有文本值

        /* 说  明：清空程序的所有文本值
         **/
        public static void ClearAllText()
        {

            // Visits only each open form's direct child controls; text boxes and combo boxes
            // inside panels, group boxes or tab pages are not reached.
            foreach (Form form in Application.OpenForms)
            foreach (Control ctrl in form.Controls)
            {

                if (ctrl is TextBox || ctrl is ComboBox)
                {

                    ctrl.Text = string.Empty;

                }

            }


        }

        #endregion


        #region 导出excel

        /* 说  明：导出excel
         **/




        public static void ExplortEXcel(string fileName, DataGridView myDGV)
        {
            // The outer catch reports any error not handled inside, such as a COM failure while
            // writing cells.
            try
            {
                // Grids styled by dataGridView_YX have no blank new row, so a grid with no results
                // shows the hint in the else branch.
                if (myDGV.Rows.Count > 0)
                {
                    String FSaveFileName = "";
                    SaveFileDialog saveOpenFileDialog = new SaveFileDialog();

                    saveOpenFileDialog.DefaultExt = "xlsx";
                    saveOpenFileDialog.Filter = "Excel文件|*.xlsx";
                    saveOpenFileDialog.FileName = fileName; //设置默认文件名
                    if (saveOpenFileDialog.ShowDialog() != DialogResult.OK) return; //显示保存文件对话框
                    FSaveFileName = saveOpenFileDialog.FileName; //获取文件名，包括路径
                    // A chosen name without any dot ends the export with no message. The dialog
                    // adds .xlsx when AddExtension is left at its default.
                    if (FSaveFileName.IndexOf(".") < 0)
                    {
                        return;
                    }

                    // Creates the COM object from the class ID and casts it to Excel.Application;
                    // if creation fails, CreateInstance throws and the outer catch shows the
                    // error.
                    Excel.Application myExcel = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));


                    if (null == myExcel)
                    {
                        MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                        return;
                    }
                    Excel.Workbooks myWorkbooks = myExcel.Workbooks;
                    Excel.Workbook myWorkbook = myWorkbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet); //创建新的工作簿
                    // Worksheets are indexed from 1 in Excel's COM model.
                    Excel.Worksheet mySheet = (Excel.Worksheet)myWorkbook.Worksheets[1];// 取得sheet1 

                    //写入标题
                    for (int i = 0; i < myDGV.ColumnCount; i++)
                    {
                        // Row 1 holds the headers, so data starts at row 2: with 3 columns and 2
                        // rows, headers fill A1:C1 and values fill A2:C3.
                        mySheet.Cells[1, i + 1] = myDGV.Columns[i].HeaderText;
                    }


                    //写入数值
                    for (int r = 0; r < myDGV.Rows.Count; r++)
                    {
                        for (int i = 0; i < myDGV.ColumnCount; i++)
                        {
                            // Cell values are copied as objects, so Excel decides how to type
                            // them; null cells stay empty.
                            mySheet.Cells[r + 2, i + 1] = myDGV.Rows[r].Cells[i].Value;
                        }
                        // Pumps the message loop once per row so the window stays responsive
                        // during a long export.
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // Formatting runs after all data is written so AutoFit sees the final
                    // contents. The row-1 settings come later and override the sheet-wide height
                    // and font.
                    mySheet.Columns.EntireColumn.AutoFit();//列宽自适应
                    mySheet.Rows.RowHeight = 20;
                    mySheet.Rows.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    mySheet.Rows.Font.Name = "微软雅黑";
                    mySheet.Rows[1].RowHeight = 25;
                    mySheet.Rows[1].Font.Bold = true;
                    mySheet.Rows[1].Font.Size = 12;
                    if (FSaveFileName != "")
                    {
                        try
                        {

                            // Marking the workbook saved keeps Quit from prompting; SaveCopyAs
                            // writes the file without giving the workbook that path.
                            myWorkbook.Saved = true;

                            myWorkbook.SaveCopyAs(FSaveFileName);

                        }
                        catch (Exception ex)
                        {
                            // A failed save is reported here; Excel is quit and the success
                            // message below is not shown.
                            MessageBox.Show("导出文件时出错,文件可能正被打开！\n" + ex.Message);
                            myExcel.Quit();
                            return;
                        }
                    }
                    // Quit followed by a forced collection lets the released COM wrappers be
                    // finalised so the Excel process can end.
                    myExcel.Quit();
                    System.GC.Collect(); //强行销毁 

                    MessageBox.Show(FSaveFileName + "保存成功", "提示", MessageBoxButtons.OK);
                }
                else
                {
                    MessageBox.Show("请点击查询后再选择导出数据！", "提示", MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }




        }


        /// <summary>
        /// Runs the same export as ExplortEXcel, but the path comes from the caller with no dialog
        /// and no success box. A failed save is reported, yet Excel is still quit and the method
        /// ends normally.
        /// </summary>
        public static void ExplortEXcel_SaveFileName(string FSaveFileName, DataGridView myDGV)
        {
            try
            {
                if (myDGV.Rows.Count > 0)
                {
                    // A path without any dot returns with no message.
                    if (FSaveFileName.IndexOf(".") < 0)
                    {
                        return;
                    }

                    Excel.Application myExcel = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));


                    if (null == myExcel)
                    {
                        MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                        return;
                    }
                    Excel.Workbooks myWorkbooks = myExcel.Workbooks;
                    Excel.Workbook myWorkbook = myWorkbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet); //创建新的工作簿
                    Excel.Worksheet mySheet = (Excel.Worksheet)myWorkbook.Worksheets[1];// 取得sheet1 

                    //写入标题
                    for (int i = 0; i < myDGV.ColumnCount; i++)
                    {
                        mySheet.Cells[1, i + 1] = myDGV.Columns[i].HeaderText;
                    }


                    //写入数值
                    for (int r = 0; r < myDGV.Rows.Count; r++)
                    {
                        for (int i = 0; i < myDGV.ColumnCount; i++)
                        {
                            mySheet.Cells[r + 2, i + 1] = myDGV.Rows[r].Cells[i].Value;
                        }
                        System.Windows.Forms.Application.DoEvents();
                    }
                    mySheet.Columns.EntireColumn.AutoFit();//列宽自适应
                    mySheet.Rows.RowHeight = 20;
                    mySheet.Rows.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    mySheet.Rows.Font.Name = "微软雅黑";
                    mySheet.Rows[1].RowHeight = 25;
                    mySheet.Rows[1].Font.Bold = true;
                    mySheet.Rows[1].Font.Size = 12;
                    if (FSaveFileName != "")
                    {
                        try
                        {

                            myWorkbook.Saved = true;

                            myWorkbook.SaveCopyAs(FSaveFileName);

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("导出文件时出错,文件可能正被打开！\n" + ex.Message);
                        }
                    }
                    myExcel.Quit();
                    System.GC.Collect(); //强行销毁 

                }
                else
                {
                    MessageBox.Show("请点击查询后再选择导出数据！", "提示", MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        #region 设置DataGridView样式

        /* 说  明：统一设置DataGridView的显示样式（整行选择、只读、居中）
         **/
        public static void dataGridView_YX(DataGridView dgv)
        {
            // Settings apply to this grid only. The new Font becomes the grid's default, which
            // cells without their own font inherit.
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect; //整行选择
            dgv.ReadOnly = true; //只读
            dgv.RowHeadersVisible = false;
            // With AllowUserToAddRows off there is no blank new row, so Rows.Count in the Excel
            // exports equals the number of data rows.
            dgv.AllowUserToAddRows = false;
            dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter; //内容居中
            dgv.Font = new Font("微软雅黑", 10f);
            dgv.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            // AllCells measures every cell on layout, which takes time on large result sets.
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter; //标题居中
        }
        #endregion

        #region 定义登陆用户

        /* 说  明：定义登陆用户
         **/


        private static string admin; //定义用户

        /// <summary>
        /// Session values set at login and read elsewhere; these properties are plain wrappers with
        /// no checks.
        /// </summary>
        public static string Admin
        {
            get { return admin; }
            set { admin = value; }
        }
        #region 定义全局变量 登陆用户ID
        private static string userID;//定义UserID

        public static string UserID
        {
            get { return userID; }
            set { userID = value; }
        }
        #endregion
        #region 定义全局变量 地图编号

        private static int mapID;

        public static int MapID
        {
            get { return mapID; }
            set { mapID = value; }
        }
        #endregion
       
        #region 定义全局变量 版本

        private static string edition;//定义全局变量

        public static string Edition
        {
            get { return edition; }
            set { edition = value; }
        }
        #endregion
        #endregion
        #region 定义全局变量 传值

        /* 说  明：定义传值
         **/
        //定义全局变量_传值
        public static int values;//定义全局变量

        /// <summary>
        /// The field is also public, so Values and values share the same storage.
        /// </summary>
        public static int Values
        {
            get { return values; }
            set { values = value; }
        }
        #endregion

        #region 执行增删改操作
        /* 说  明：封装执行和增删改操作
         * 调用：MYSQL.NonQuery（"SQL语句"）;
         **/
        public static int NonQuery(string Tsql)
        {
            //定义方法，返回类型：int NonQuery，方法名称：NonQuery，参数类型：string Tsql
            //执行增删改操作
            try //捕捉异常
            {
                // One connection per call, and the using block closes it even when the command
                // throws.
                using (SqlConnection aConn = new SqlConnection(Conn01)) //初始化连接器
                {
                    aConn.Open(); //打开连接器
                    SqlCommand aSqlComm = new SqlCommand(Tsql, aConn); //初始化命令器,Tsql：需要执行的SQL语句，aConn：连接器
                    aSqlComm.CommandTimeout = 720; //设置管理超时时间为720s
                    // Returns the affected row count. Because the catch also returns 0, a failure
                    // looks the same as a statement that touched no rows.
                    var Iresult = aSqlComm.ExecuteNonQuery(); //执行，返回受影响的行数
                    aConn.Dispose();
                    aConn.Close();

                    return Iresult; //返回受影响的行数
                }
            }
            catch //捕获异常
            {
                return 0; //返回0
            }
        }
        #endregion
        #region 返回用户配置文件表中某个字符值


        /* 说  明：封装返回SQL语句查询的唯一值，返回类型：string，参数类型：string
         * 调用：MYSQL.Scalar（"SQL语句"）;
         **/
        public static string Scalar(string Tsql)
        {
            try //捕捉异常
            {
                using (SqlConnection aConn = new SqlConnection(Conn01)) //初始化连接器Conn01
                {
                    aConn.Open(); //打开连接器
                    SqlCommand aComm = new SqlCommand(Tsql, aConn); //初始化命令器
                    aComm.CommandTimeout = 720; //设置管理超时720s
                    // A NULL or missing value converts to an empty string, so it never looks like
                    // the failure marker.
                    string result = Convert.ToString(aComm.ExecuteScalar()); //执行并返回查询结果中的第一行第一列
                    aConn.Dispose();
                    aConn.Close();
                    return result; //返回结果
                }
            }
            catch //包含异常
            {
                // The failure marker is the text " -1" with a leading space, so callers must
                // compare against exactly that.
                return " -1"; //返回-1
            }
        }

        #endregion

        #region SQL语句输出方法shuzu

        /* 说  明：封装返回SQL语句查询结果的所有唯一值，返回类型List<string>，参数类型string
        *        用于返回第一列的字段值
         * 调用：MYSQL.shuzu（"SQL语句"）;
         **/
        public static List<string> shuzu(string Tsql)
        {
            try //捕捉异常
            {


                using (SqlConnection conn = new SqlConnection(Conn01)) //原conn
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(Tsql, conn);
                    // Reads rows forward and keeps only column 0 of each, using ToString, so NULL
                    // values become empty strings.
                    SqlDataReader drd = comm.ExecuteReader();
                    List<string> shuzu = new List<string>();

                    while (drd.Read())
                    {
                        shuzu.Add(drd[0].ToString());
                    }
                    drd.Close();
                    conn.Dispose();
                    conn.Close();
                    return shuzu;
                }

            }
            catch
            {
                // Failure returns an empty list, the same as a query with no rows.
                return new List<string>();
            }
        }

        #endregion


        #region 输出查询结果的DataTable对象
        
         /* 说  明：封装返回SQL语句查询结果的DataTable对象，返回类型DataTable，参数类型string
         * 调用：MYSQL.dt（"SQL语句"）;
         **/
        public static DataTable dt(string tsql)
        {
            //返回查询结果的DataSet对象dt值
            try //捕捉异常
            {
                // The adapter opens and closes the connection itself during Fill, so no explicit
                // Open is needed.
                SqlConnection aConn = new SqlConnection(Conn01); //初始化连接器Conn01
                SqlDataAdapter aDA = new SqlDataAdapter(tsql, aConn); //初始化数据适配器，tsql：查询的SQL语句，aConn：连接器
                aDA.SelectCommand.CommandTimeout = 720;
                DataSet aDS = new DataSet(); //初始化数据适配器，为了填充DateTable
                aDA.Fill(aDS); //填充
                // Only the first result set is returned; a batch with several SELECTs fills more
                // tables, and those are dropped.
                return aDS.Tables[0]; //返回第一张表
            }
            catch //包含异常
            {
                DataSet aDS = new DataSet(); //初始化数据适配器
                // Adds one table with no columns or rows, so callers get a usable DataTable
                // instead of null.
                aDS.Tables.Add();
                return aDS.Tables[0]; //返回第一张表
            }
        }
        #endregion
        #region 判断输入的手机号码是否格式正确
        /* 说  明：实现判断手机号码
         * 输入：string 
         * 返回值类型：bool
         * 
         * 调用：MYSQL.IsHandset(手机号);
         **/

        public static bool IsHandset(string str_handset)
        {
            // The pattern is anchored at both ends: a '1', one character from the class (the comma
            // is literal), then 9 digits. "13812345678" matches; a longer string does not.
            return System.Text.RegularExpressions.Regex.IsMatch(str_handset, @"^[1][3,5,4,6,7,8,9]\d{9}$");
        }
        #endregion
        #region 属性：加载图片
        /// <summary>
        /// Image the fingerprint methods work on. Either SimilarPhoto overload sets it, and it is
        /// null until then.
        /// </summary>
        private Image SourceImg;
        #endregion

        #region 获取相似度比较值
        /// <summary>
        /// 获取相似度比较值
        /// </summary>
        /// <param name="a">图片a</param>
        /// <param name="b">图片b</param>
        /// <returns></returns>
        public static int CalcSimilarDegree(string a, string b)//根据Hash指纹比较   
        {
            // Counts differing positions (a Hamming distance) between two equal-length strings
            // such as GetHash results; lower means more alike. "0110" against "0011" gives 2.
            // Unequal lengths throw.
            if (a.Length != b.Length) throw new ArgumentException();
            int count = 0;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) count++;
            }
            return count;
        }
        #endregion

        #region levenshtein算法

        /// <summary>
        /// levenshtein算法
        /// </summary>
        /// <param name="str1">字符串1</param>
        /// <param name="str2">字符串2</param>
        /// <returns></returns>
        public static float levenshtein(string str1, string str2)
        {
            // Builds the full (len1+1) by (len2+1) edit-distance table. dif[i,j] is the fewest
            // single-character inserts, deletes or substitutions that turn the first i characters
            // of str1 into the first j of str2.
            int len1 = str1.Length;
            int len2 = str2.Length;
            int[,] dif = new int[len1 + 1, len2 + 1];//矩阵
            int i = 0;
            // Row and column 0 hold the cost of building from or to an empty prefix: i deletions
            // or i insertions.
            while (i <= len1)//第一列赋值
            {
                dif[i, 0] = i;
                i++;
            }
            i = 0;
            while (i <= len2)
            {
                dif[0, i] = i;//第一行赋值
                i++;
            }

            int temp;//是否改变
            for (int ileft = 1; ileft <= len1; ileft++)
            {
                for (int jup = 1; jup <= len2; jup++)
                {
                    if (str1[ileft - 1] == str2[jup - 1])
                    {
                        temp = 0;
                    }
                    else
                    {
                        temp = 1;
                    }
                    // Takes the cheapest of three moves: substitute or keep (diagonal plus temp),
                    // insert (left plus 1) and delete (up plus 1).
                    dif[ileft, jup] = Math.Min(Math.Min(dif[ileft - 1, jup - 1] + temp,
                                                        dif[ileft, jup - 1] + 1),
                                                        dif[ileft - 1, jup] + 1);
                }
            }
            // Writes both strings and their distance to the console on every call.
            Console.WriteLine("字符串\"" + str1 + "\"与\"" + str2 + "\"的比较");
            Console.WriteLine("差异步骤：" + dif[len1, len2]);
            // Normalises to a similarity between 0 and 1: "kitten" against "sitting" has distance
            // 3 and longer length 7, giving 1 - 3/7 ≈ 0.571. Identical strings give 1.
            return 1 - (float)dif[len1, len2] / Math.Max(str1.Length, str2.Length);
        }
        #endregion

        #region 获取指纹值
        /// <summary>
        /// 获取指纹
        /// </summary>
        /// <returns>消除颜色后的图像值</returns>
        public string GetHash()
        {
            // Average-hash pipeline: shrink to 8x8, convert to gray, take the mean, then mark each
            // pixel 1 if it is at or above the mean. Yields 64 characters of 0 and 1; SimilarPhoto
            // must be called first.
            Image img = ReduceSize();
            byte[] grayValues = ReduceColor(img);
            byte avg = CalcAverage(grayValues);
            return ComputeBits(grayValues, avg);
        }
        #endregion

        #region 缩小图片的值
        /// <summary>
        /// 缩小图片的值
        /// </summary>
        /// <param name="width">缩小后的宽度 默认是8(可以改变遂大)</param>
        /// <param name="height">缩小后的高度 默认是8(可以改变遂大)</param>
        /// <returns></returns>
        private Image ReduceSize(int width = 8, int height = 8)
        {
            // The abort callback always returns false, so thumbnail creation is never cancelled.
            // The image is stretched to 8x8 whatever its aspect ratio.
            return SourceImg.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
        }
        #endregion

        #region 消除颜色
        /// <summary>
        /// 消除颜色
        /// </summary>
        /// <param name="image">缩小后的图像</param>
        /// <returns></returns>
        private byte[] ReduceColor(Image image)
        {
            // GetPixel needs a Bitmap, so the thumbnail is copied into one first.
            Bitmap bitmap = new Bitmap(image);
            byte[] grayValues = new byte[image.Width * image.Height];
            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    // Weighted luminance in integer percent: R=200, G=100, B=50 gives (6000 + 5900
                    // + 550) / 100 = 124, truncated.
                    byte gray = (byte)((color.R * 30 + color.G * 59 + color.B * 11) / 100);
                    // With the square 8x8 default, pixel (x, y) goes to x*8 + y, so the array runs
                    // column by column; hashes compared with each other must both come from this
                    // same layout.
                    grayValues[x * image.Width + y] = gray;
                }
            }
            return grayValues;
        }
        #endregion

        #region 算出均值
        /// <summary>
        /// 算出均值
        /// </summary>
        /// <param name="values">灰度值</param>
        /// <returns></returns>
        private byte CalcAverage(byte[] values)
        {
            int sum = 0;
            for (int i = 0; i < values.Length; i++)
                sum += values[i];
            // Integer division truncates. A sum of 64 bytes is at most 64 * 255, which fits easily
            // in an int.
            return Convert.ToByte(sum / values.Length);
        }
        #endregion

        #region 压缩成01码
        /// <summary>
        /// 压缩成01码
        /// </summary>
        /// <param name="values"></param>
        /// <param name="averageValue"></param>
        /// <returns></returns>
        private string ComputeBits(byte[] values, byte averageValue)
        {
            char[] result = new char[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Pixels equal to the average count as 1: with average 124, a value of 124 gives
                // '1' and 123 gives '0'.
                if (values[i] < averageValue)
                    result[i] = '0';
                else
                    result[i] = '1';
            }
            return new string(result);
        }
        #endregion

        private static Image.GetThumbnailImageAbort thumbnailAbort = null;

        /// <summary>
        /// 文件路径
        /// </summary>
        /// <param name="filePath">文件的物理地址</param>
        public void SimilarPhoto(string filePath)
        {
            // Image.FromFile keeps the file locked until the image is disposed.
            SourceImg = Image.FromFile(filePath);
        }
        /// <summary>
        /// 字符流
        /// </summary>
        /// <param name="stream">字符流</param>
        public void SimilarPhoto(Stream stream)
        {
            // The stream must stay open while SourceImg is in use, since GDI+ may read it later.
            SourceImg = Image.FromStream(stream);
        }

        #region 使用windows默认浏览器打开

        public static void OpenDefaultBrowserUrl(string url)
        {
            try
            {
                // Reads the shell's open command for http URLs from HKEY_CLASSES_ROOT to find the
                // browser executable.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command\");
                if (key != null)
                {
                    // The default value is typically a quoted path followed by arguments; the
                    // leading quote is trimmed so the path can be cut at .exe.
                    string s = key.GetValue("").ToString().TrimStart('"');
                    int stop = s.IndexOf(".exe", StringComparison.Ordinal);
                    if (stop == -1)
                    {
                        // Ordinal search is case-sensitive, so the upper-case spelling is tried
                        // separately; mixed case such as .Exe is found by neither search.
                        stop = s.IndexOf(".EXE", StringComparison.Ordinal);
                    }
                    // A leading quote is trimmed above. For "\"C:\b.exe\" %1" and "C:\b.exe %1", stop
                    // is 4 and Substring(0, 8) gives C:\b.exe.
                    var defaultBrowserPath = s.Substring(0, stop + 4);
                    // The URL is passed as the browser's argument. If Process.Start returns null,
                    // explorer.exe is tried next, then a shell launch of the URL itself.
                    var app = Process.Start(defaultBrowserPath, url);
                    if (app == null)
                    {
                        var noDefaultbrowserapp = Process.Start("explorer.exe", url);
                        if (noDefaultbrowserapp == null)
                        {
                            Process.Start(url);
                        }
                    }
                }
                else
                {
                    // With no http handler key, explorer.exe is asked to open the URL.
                    var noDefaultbrowserapp = Process.Start("explorer.exe", url);
                    if (noDefaultbrowserapp == null)
                    {
                        Process.Start(url);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure shows the full exception text and the URL so the user can copy it by
                // hand.
                MessageBox.Show("打开浏览器失败！失败原因：" + ex + "\r\n请手动复制下载地址 " + url + " 粘贴至浏览器后下载更新！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

       
    }
}
