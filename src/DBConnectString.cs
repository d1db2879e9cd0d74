/*
 * Maps a shop code to a database connection string taken from application settings. A static
 * constructor fills one table once, before first use, and GetConnectionByShop reads it.
 */
using System;
using System.Linq;

namespace DALRAFEN
{
    public class DBConnectString
    {
        private static System.Collections.Hashtable _connections;

        static DBConnectString()
        {
            // Keys are stored in upper case so the lookup can uppercase its input. Hashtable.Add
            // would throw on a repeated code, and each of the seventeen codes appears once.
            _connections = new System.Collections.Hashtable();
            _connections.Add("CA19A", Properties.Settings.Default.Tiger132ConnectString);
            _connections.Add("CID01", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID02", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CIA02", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID03", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID04", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID05", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID06", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID07", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID36", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CID26", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CA199", Properties.Settings.Default.Tiger132ConnectString);
            _connections.Add("CA19B", Properties.Settings.Default.Tiger0ConnectString);
            _connections.Add("CA198", Properties.Settings.Default.Tiger4ConnectString);
            _connections.Add("CW001", Properties.Settings.Default.Tiger4ConnectString);
            _connections.Add("CW005", Properties.Settings.Default.Tiger11ConnectString);
            _connections.Add("CW003", Properties.Settings.Default.Tiger9ConnectString);
        }
        public static string GetConnectionByShop(string shop)
        {

            // Stays empty unless the shop is found.
            string connection = string.Empty;
            // "cid02" becomes "CID02" and finds the Tiger0 setting. An unknown code returns an
            // empty string, and a null shop throws on ToUpper.
            if (_connections.Contains(shop.ToUpper()))
            {
                connection = _connections[shop.ToUpper()].ToString();
                // A mapped setting that is empty or only spaces falls back to the Tiger0
                // connection string.
                if (string.IsNullOrEmpty(connection.Trim()))
                {
                    connection = Properties.Settings.Default.Tiger0ConnectString;
                }
            }
            return connection;
        }

    }
}
