/*
 * Carries one user's identity, role and contact fields together with settings derived from a
 * context path. The path constructors read an ini file under that path with WellatoPropertyReader,
 * take the DB connection string from it and keep the reader for GetProperty. Log and work folders
 * are built from the same path. Main, archive and current database names come from the shared
 * reader instance when the object is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using SMART.Common.DTO;

namespace Wellato.Common
{
    public class UserContext
    {
        int _id;
        int _clientId;
        string _userId;
        /// <summary>
        /// Name and contact fields start as empty strings, so their getters return "" rather than
        /// null until set; _userId and _password have no initializer and start null.
        /// </summary>
        private string _firstName = "";
        private string _lastName = "";
        private string _address = "";
        private string _phoneNo = "";
        private string _loginId = "";
        private string _roleName = "";
        private string _role = "";
        private string _emailId = "";
     
        /// <summary>
        /// Stays null until a caller assigns it, because no constructor fills it.
        /// </summary>
        private Dictionary<int, string> _storeDBConnectionString;
        public Dictionary<int, string> StoreDBConnectionString
        {
            get { return _storeDBConnectionString; }
            set { _storeDBConnectionString = value; }
        }
        

        string _password;

        private string DBConnectionString;
        private string contextPath;
        private string lornerixDatabase;
        WellatoPropertyReader property;
        /// <summary>
        /// Starts as an empty list, so LanvatixClientIdList is non-null unless a caller sets it to
        /// null.
        /// </summary>
        List<string> lanvatixClientIdList = new List<string>();
        private string userName;
        public string LornerixDatabase
        {
            get { return lornerixDatabase; }
            set { lornerixDatabase = value; }
        }

        /// <summary>
        /// Field initializers run before any constructor body, including the parameterless one.
        /// They read the shared WellatoPropertyReader instance rather than the ini file loaded
        /// below, so CurrentDatabase starts equal to mainDB until set.
        /// </summary>
        string currentDatabase = SMART.Common.DTO.WellatoPropertyReader.GetInstance().GetValue("database.main");
        public string CurrentDatabase
        {
            get { return currentDatabase; }
            set { currentDatabase = value; }
        }
        string mainDB = SMART.Common.DTO.WellatoPropertyReader.GetInstance().GetValue("database.main");
        string archiveDB = SMART.Common.DTO.WellatoPropertyReader.GetInstance().GetValue("database.archive");
        public UserContext()
        {

        }

        public UserContext(string ctxPath)
        {
            // ContextPath is concatenated with no separator added, so ctxPath must end with one:
            // "C:\app\" gives "C:\app\system.ini", while "C:\app" would give "C:\appsystem.ini".
            contextPath = ctxPath;            
            string systemIni = this.ContextPath + "system.ini";
            // The reader is kept in property so GetProperty can look up other keys from the same
            // file later.
            property = new WellatoPropertyReader(systemIni);
            DBConnectionString = property.GetValue("db.connection.string");
        }

        /// <summary>
        /// Works like the one-argument constructor, but the ini file name is chosen by the caller
        /// and is relative to the context path.
        /// </summary>
        public UserContext(string ctxPath, string iniFile)
        {
            contextPath = ctxPath;           
            string systemIni = this.ContextPath + iniFile;
            property = new WellatoPropertyReader(systemIni);
            DBConnectionString = property.GetValue("db.connection.string");
        }
     
        /// <summary>
        /// Works only after a path constructor has set property; after the parameterless
        /// constructor, property is null and this call throws.
        /// </summary>
        public string GetProperty(string key)
        {
            return property.GetValue(key);
        }
        

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public string ContextPath
        {
            get { return contextPath; }
            set { contextPath = value; }
        }
        /// <summary>
        /// Like the ini path, this appends directly to contextPath, so "C:\app\" yields
        /// "C:\app\log".
        /// </summary>
        public string GetLogFolder()
        {
            return contextPath + "log";
        }

        public string GetWorkFolder()
        {
            return contextPath + "work";
        }



        public string DBConnectionString1
        {
            get { return this.DBConnectionString; }
            set { DBConnectionString = value; }
        }

    
        /// <summary>
        /// Appends a line of the form "timestamp:message" to Web_Client_Error.log in the log
        /// folder, creating the file if it is absent; the timestamp is local time in the current
        /// culture's default format.
        /// </summary>
        public void logMessage(string message)
        {
            // Any exception, such as a missing log folder, is swallowed, so a failed log write
            // never reaches the caller.
            try
            {
                using (StreamWriter outfile = new StreamWriter(this.GetLogFolder() + @"\Web_Client_Error.log", true))
                {
                    DateTime dt = System.DateTime.Now;
                    outfile.WriteLine(dt.ToString() + ":" + message);
                    outfile.Close();
                }
            }
            catch (Exception)
            {
               
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
        public int ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }      

        public string Role
        {
            get
            {
                return _role;
            }
            set
            {
                _role = value;
            }
        }

        public string EmailId
        {
            get
            {
                return _emailId;
            }
            set
            {
                _emailId = value;
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
            }
        }
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
            }
        }
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }
        public string PhoneNo
        {
            get
            {
                return _phoneNo;
            }
            set
            {
                _phoneNo = value;
            }
        }
        public string LoginId
        {
            get
            {
                return _loginId;
            }
            set
            {
                _loginId = value;
            }
        }
        public string RoleName
        {
            get
            {
                return _roleName;
            }
            set
            {
                _roleName = value;
            }
        }
        public List< string> LanvatixClientIdList
        {
            get
            {
                return lanvatixClientIdList;
            }
            set
            {
                this.lanvatixClientIdList = value;
            }
        }

    }
}
