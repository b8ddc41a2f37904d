/*
 * Holds the host, credentials, connection type, camera capability flags, destination and proxy
 * credentials for a camera connection, and saves them as a multi-string registry value. The
 * parameterless constructor fills in defaults and then loads saved values; the copy constructor
 * copies another instance and does not touch the registry. Every registry method picks its key the
 * same way. When the app runs from a browser Source that is not a file, the key is that page's
 * scheme and authority, and the host and SSL setting come from the URL; otherwise a fixed key is
 * used and the host and SSL setting are stored in the value itself. Passwords are encrypted with
 * DPAPI for the current user and Base64-encoded, and SetConnectionData writes its entries in the
 * same index order that GetConnectionData reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Interop;
using Selnevel.Common.Tools;

namespace Selnevel.Common.NetWork
{
    // A simple data structure class, declared "public".
    public class ConnectionData
    {

        #region [[ MEMBER ]]
        
        // HostName
        public String HostName
        {
            get;
            set;
        }
        
        // UserName
        public String UserName
        {
            get;
            set;
        }
        
        // Password
        public String Password
        {
            get;
            set;
        }

        // 接続装置
        public ConnectionType ConnectType
        {
            // Nomal means port 80 and SSL means port 443 in HostNameForWindowTitle; on the desktop
            // it is saved as the string "1" for SSL and "0" otherwise.
            get;
            set;
        }

        // カメラ機種
        public CameraType CamType 
        {
            // Only the three defined flags survive loading; any saved number outside 0 to 7 loads
            // as None.
            get;
            set;
        }

        /// <summary>
        /// Saved as its integer text and read back with Enum.Parse; any parse error falls back to
        /// Global.
        /// </summary>
        public Destination ModelDestination
        {
            get;
            set;
        }

        // ProxyUserName
        public String ProxyUserName
        {
            // Proxy credentials are written only when this is non-empty, and read only when the
            // saved value has the two extra entries.
            get;
            set;
        }
        
        // ProxyPassword
        public String ProxyPassword
        {
            get;
            set;
        }

        // ウィンドウタイトル表示用 ホスト名
        public String HostNameForWindowTitle
        {
            get
            {
                // Counts the colon-separated parts. A plain host with a port gives 2, and a
                // bracketed IPv6 literal with a port gives 4 to 9 because its own colons add
                // parts. A null HostName makes Split throw.
                Int32 portCnt = HostName.Split(':').Length;
                // Only the default port for the connection type is stripped; any other port stays
                // in the title.
                String portStr = (ConnectType == ConnectionType.Nomal) ? ":80" : ":443";
                // Examples: "cam:443" with SSL gives "cam". "[fe80::1]:80" with Nomal splits into
                // 4 parts, ends with "]:80" and gives "[fe80::1]". "cam:8080" with Nomal is kept
                // as is because it ends in "080", not ":80".
                if ((portCnt >= 4 && portCnt <= 9 && HostName.StartsWith("[") && HostName.EndsWith("]" + portStr)) ||
                    (portCnt == 2 && HostName.EndsWith(portStr)))
                {
                    return HostName.Remove(HostName.Length - portStr.Length);
                }
                return HostName;
            }
        }
        #endregion [[ MEMBER ]]

        #region [[ ENUM&CONST&STATIC ]]
        public enum ConnectionType
        {
            Nomal = 0,
            SSL
        }

        /// <summary>
        /// Bit flags that can be combined; GetConnectionData ORs every member together to get the
        /// largest accepted value, which is 7 with the three flags shown.
        /// </summary>
        [Flags]
        public enum CameraType
        {
            None = 0,
            SupportPTZ = 1 << 0,
            SupportFocus = 1 << 1,
            SupportDome = 1 << 2

        }

        // 仕向先
        public enum Destination
        {
            Global = 0,
            China
        }

        /// <summary>
        /// レジストリキー
        /// </summary>
        private const String REGISTRY_KEY_LOCAL_CONNECTION_DATA = "ConnectionData";
        #endregion [[ ENUM&CONST&STATIC ]]

        #region [[ INSTANCE ]]

        /// <summary>
        /// 文字コード
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding("UTF-8");

        #region [Public methods]
        /// <summary>
        /// Sets every field to its default first, so anything GetConnectionData cannot find or
        /// parse stays at that default, and then loads from the registry.
        /// </summary>
        public ConnectionData()
        {
            HostName = String.Empty;
            UserName = String.Empty;
            Password = String.Empty;
            ConnectType = ConnectionType.Nomal;
            CamType = CameraType.None;
            ModelDestination = Destination.Global;
            ProxyUserName = String.Empty;
            ProxyPassword = String.Empty;

            // 接続情報を取得する
            GetConnectionData();
        }

        /// <summary>
        /// Copies all eight values from another instance without reading the registry. A null
        /// argument gives the same defaults as the other constructor, but without the registry
        /// load.
        /// </summary>
        public ConnectionData(ConnectionData connectionData)
        {
            if (connectionData != null)
            {
                HostName = connectionData.HostName;
                UserName = connectionData.UserName;
                Password = connectionData.Password;
                ConnectType = connectionData.ConnectType;
                CamType = connectionData.CamType;
                ModelDestination = connectionData.ModelDestination;
                ProxyUserName = connectionData.ProxyUserName;
                ProxyPassword = connectionData.ProxyPassword;
            }
            else
            {
                HostName = String.Empty;
                UserName = String.Empty;
                Password = String.Empty;
                ConnectType = ConnectionType.Nomal;
                CamType = CameraType.None;
                ModelDestination = Destination.Global;
                ProxyUserName = String.Empty;
                ProxyPassword = String.Empty;
            }
        }

        /// <summary>
        /// 接続情報を取得する
        /// </summary>
        private void GetConnectionData()
        {
            // *************************************************
            // *** Scheme or Authority が異なる場合は、取得したデータは使用しない ***
            // *************************************************

            if ((BrowserInteropHelper.Source != null) && (!BrowserInteropHelper.Source.IsFile)) // Web ブラウザ経由で起動した場合
            {
                // The key is the page URL's scheme and authority, so data saved under http is
                // separate from https and from any other host or port. Nothing is loaded unless a
                // String[] is stored under that key.
                Object data = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                if ((data != null) && (data is String[]))
                {
                    // In browser mode the host and SSL flag come from the page URL, because the
                    // stored value holds neither.
                    HostName = BrowserInteropHelper.Source.Authority;

                    // 接続装置
                    ConnectType = (BrowserInteropHelper.Source.GetLeftPart(UriPartial.Scheme) == Uri.UriSchemeHttps + Uri.SchemeDelimiter) ? ConnectionType.SSL : ConnectionType.Nomal;

                    // Browser layout: 0 user name, 1 protected password, 2 camera type, 3
                    // destination, 4 proxy user name, 5 protected proxy password. Each group is
                    // read only when the array is long enough to hold it.
                    String[] dataList = (String[])data;
                    if (dataList.Length >= 3)
                    {
                        // cookieUserName
                        UserName = dataList[0];

                        // cookiePassword
                        try
                        {
                            // A value that is not valid Base64 makes UnprotectPassword throw
                            // FormatException, which leaves the password empty.
                            Password = UnprotectPassword(dataList[1]);
                        }
                        catch (FormatException)
                        {
                            Password = String.Empty;
                        }

                        // 機種
                        try
                        {
                            // Builds the mask of all defined flags (0|1|2|4 = 7), which bounds the
                            // accepted range.
                            CameraType camTypeAll = CameraType.None;
                            foreach (CameraType value in Enum.GetValues(typeof(CameraType)))
                            {
                                camTypeAll |= value;
                            }
                            // Reset first, so an out-of-range number leaves None.
                            CamType = CameraType.None;
                            Int32 camTypeInteger = Int32.Parse(dataList[2]);
                            // Example: "5" passes the 0 to 7 check and gives SupportPTZ |
                            // SupportDome. "8" or "-1" fails the check and stays None. Non-numeric
                            // text throws FormatException and also gives None.
                            if (camTypeInteger <= (Int32)camTypeAll && camTypeInteger >= (Int32)CameraType.None)
                            {
                                CameraType camType = (CameraType)camTypeInteger;
                                if ((camType & CameraType.SupportPTZ) == CameraType.SupportPTZ)
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                if ((camType & CameraType.SupportFocus) == CameraType.SupportFocus)
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                if ((camType & CameraType.SupportDome) == CameraType.SupportDome)
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            CamType = CameraType.None;
                        }
                    }
                    if (dataList.Length >= 4)
                    {
                        // 仕向先
                        try
                        {
                            // Enum.Parse accepts either a member name or its number, and
                            // SetConnectionData writes the number; the bare catch turns any
                            // failure into Global.
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), dataList[3]);
                        }
                        catch
                        {
                            ModelDestination = Destination.Global;
                        }
                    }
                    // Proxy entries exist only when SetConnectionData had a non-empty
                    // ProxyUserName, which gives 6 entries instead of 4.
                    if (dataList.Length >= 6)
                    {
                        // ProxyUserName
                        ProxyUserName = dataList[4];

                        // ProxyPassword
                        try
                        {
                            ProxyPassword = UnprotectPassword(dataList[5]);
                        }
                        catch (FormatException)
                        {
                            ProxyPassword = String.Empty;
                        }
                    }
                }
            }
            else // デスクトップから起動した場合
            {
                // Desktop mode uses one fixed key, so only one saved connection exists whatever
                // the host.
                Object data = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if ((data != null) && (data is String[]))
                {
                    String[] dataList = (String[])data;
                    // Desktop layout: 0 host, 1 user name, 2 protected password, 3 "1" for SSL, 4
                    // camera type, 5 destination, 6 proxy user name, 7 protected proxy password.
                    // Fewer than 5 entries loads nothing.
                    if (dataList.Length >= 5)
                    {
                        // cookieHostName
                        HostName = dataList[0];

                        // cookieUserName
                        UserName = dataList[1];

                        // cookiePassword
                        try
                        {
                            Password = UnprotectPassword(dataList[2]);
                        }
                        catch (FormatException)
                        {
                            Password = String.Empty;
                        }

                        // 接続装置
                        ConnectType = (dataList[3] == "1") ? ConnectionType.SSL : ConnectionType.Nomal;

                        // 機種
                        try
                        {
                            CameraType camTypeAll = CameraType.None;
                            foreach (CameraType value in Enum.GetValues(typeof(CameraType)))
                            {
                                camTypeAll |= value;
                            }
                            CamType = CameraType.None;
                            Int32 camTypeInteger = Int32.Parse(dataList[4]);
                            if (camTypeInteger <= (Int32)camTypeAll && camTypeInteger >= (Int32)CameraType.None)
                            {
                                CameraType camType = (CameraType)camTypeInteger;
                                if ((camType & CameraType.SupportPTZ) == CameraType.SupportPTZ)
                                {
                                    CamType |= CameraType.SupportPTZ;
                                }
                                if ((camType & CameraType.SupportFocus) == CameraType.SupportFocus)
                                {
                                    CamType |= CameraType.SupportFocus;
                                }
                                if ((camType & CameraType.SupportDome) == CameraType.SupportDome)
                                {
                                    CamType |= CameraType.SupportDome;
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            CamType = CameraType.None;
                        }
                    }
                    if (dataList.Length >= 6)
                    {
                        // 仕向先
                        try
                        {
                            ModelDestination = (Destination)Enum.Parse(typeof(Destination), dataList[5]);
                        }
                        catch
                        {
                            ModelDestination = Destination.Global;
                        }
                    }

                    if (dataList.Length >= 8)
                    {
                        // ProxyUserName
                        ProxyUserName = dataList[6];

                        // ProxyPassword
                        try
                        {
                            ProxyPassword = UnprotectPassword(dataList[7]);
                        }
                        catch (FormatException)
                        {
                            ProxyPassword = String.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 接続情報を設定する
        /// </summary>
        public void SetConnectionData()
        {

            // 保存するデータを作成する
            ArrayList dataList = new ArrayList();
            // Uses the same key GetConnectionData reads from. A save made in browser mode is
            // therefore seen again only by a launch with the same URL scheme and authority, while
            // a desktop save is seen by any desktop launch.
            String registryKey = String.Empty;
            if ((BrowserInteropHelper.Source != null) && (!BrowserInteropHelper.Source.IsFile)) // Web ブラウザ経由で起動した場合
            {
                // 保存先レジストリキー
                registryKey = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);

                // 保存データ
                dataList.Add(UserName);
                // Browser mode stores no host or SSL flag, because both are taken from the URL on
                // load.
                dataList.Add(ProtectPassword(Password));
            }
            else // デスクトップから起動した場合
            {
                // 保存先レジストリキー
                registryKey = REGISTRY_KEY_LOCAL_CONNECTION_DATA;

                dataList.Add(HostName);
                dataList.Add(UserName);
                dataList.Add(ProtectPassword(Password));
                dataList.Add((ConnectType == ConnectionType.SSL) ? "1" : "0");
            }
            // Camera type and destination follow in both modes as integer text, which puts them at
            // indexes 2 and 3 in browser mode and at 4 and 5 on the desktop, matching the reader.
            dataList.Add(((Int32)CamType).ToString());

            // 仕向先
            dataList.Add(((Int32)ModelDestination).ToString());

            // Proxy entries are appended only for a non-empty user name; otherwise the proxy
            // password is not saved either.
            if (!String.IsNullOrEmpty(ProxyUserName))
            {
                dataList.Add(ProxyUserName);
                dataList.Add(ProtectPassword(ProxyPassword));
            }

            // レジストリに保存する
            if (dataList.Count > 0)
            {
                // Written as a MultiString value; GetConnectionData uses only what it reads back
                // as a String[].
                RegistryControlForVBAdminTools.WriteRegistryValue(registryKey, (String[])dataList.ToArray(typeof(String)), RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// 接続情報を削除する
        /// </summary>
        public void ClearConnectionData()
        {
            // In browser mode the URL's key is deleted without any check. On the desktop the
            // shared key is deleted only when the stored host and SSL flag match this instance, or
            // when the stored value is missing, is not a String[] or has fewer than 4 entries.
            String registryKey = String.Empty;
            if ((BrowserInteropHelper.Source != null) && (!BrowserInteropHelper.Source.IsFile)) // Web ブラウザ経由で起動した場合
            {
                registryKey = BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority);
            }
            else // デスクトップから起動した場合
            {
                registryKey = REGISTRY_KEY_LOCAL_CONNECTION_DATA;
                Object data = RegistryControlForVBAdminTools.ReadRegistryValue(registryKey);
                if ((data != null) && (data is String[]))
                {
                    String[] dataList = (String[])data;
                    if (dataList.Length >= 4)
                    {
                        ConnectionType connType = (dataList[3] == "1") ? ConnectionType.SSL : ConnectionType.Nomal;
                        if (HostName != dataList[0] || ConnectType != connType)
                        {
                            // 接続しているhost名、または接続種別が異なるので、レジストリに保存していないので、
                            // レジストリを削除しない。
                            return;
                        }
                    }
                }
            }
            
            RegistryControlForVBAdminTools.DeleteRegistryValue(registryKey);
        }

        /// <summary>
        /// 接続情報が有ることを確認する
        /// </summary>
        /// <returns>true = 有る、false = 無い</returns>
        public Boolean IsConnectionData()
        {

            // *************************************************
            // *** Scheme or Authority が異なる場合は、取得したデータは使用しない ***
            // *************************************************

            if ((BrowserInteropHelper.Source != null) && (!BrowserInteropHelper.Source.IsFile)) // Web ブラウザ経由で起動した場合
            {
                // In browser mode any stored String[] counts, even one too short for
                // GetConnectionData to load anything from.
                Object data = RegistryControlForVBAdminTools.ReadRegistryValue(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority));
                if ((data != null) && (data is String[]))
                {
                    return true;
                }
            }
            else // デスクトップから起動した場合
            {
                Object data = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_LOCAL_CONNECTION_DATA);
                if ((data != null) && (data is String[]))
                {
                    String[] dataList = (String[])data;
                    if (dataList.Length >= 4)
                    {
                        ConnectionType connType = (dataList[3] == "1") ? ConnectionType.SSL : ConnectionType.Nomal;
                        // On the desktop the saved entry must match this instance's host and SSL
                        // flag, so the method returns false for a different connection even though
                        // data exists.
                        if (HostName == dataList[0] && ConnectType == connType)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// パスワードを現在のユーザーだけが復号できるよう(DPAPI)暗号化し、Base64 にする
        /// </summary>
        private String ProtectPassword(String password)
        {
            // CurrentUser scope ties the ciphertext to the Windows user account. No extra entropy
            // is used, so UnprotectPassword passes null as well.
            return Convert.ToBase64String(ProtectedData.Protect(encoding.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// ProtectPassword で保存したパスワードを戻す。暗号化前の形式(UTF-8 の Base64)もそのまま読む
        /// </summary>
        private String UnprotectPassword(String data)
        {
            // Invalid Base64 throws FormatException here, before any decryption; the callers catch
            // it.
            Byte[] bytes = Convert.FromBase64String(data);
            try
            {
                return encoding.GetString(ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                // If DPAPI cannot decrypt the bytes, they are decoded as UTF-8 text directly, so a
                // Base64 value that was never encrypted still loads.
                return encoding.GetString(bytes);
            }
        }
        #endregion
        #endregion [[ INSTANCE ]]
    }
}
