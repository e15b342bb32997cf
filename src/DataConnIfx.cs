/*
 * Holds Informix connection settings on top of DataConn: a timeout written to XML as the TIMEOUT
 * attribute, and a current schema that XML serialization skips. InitializeModelConnection lets the
 * base class fill the model connection first and then adds these two values to it.
 */
using System;
using Microsoft.VisualStudio.Data;
using System.Data.Common;
using IBM.Data.Tools.Provider.Common;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Win32.SafeHandles;
using IBM.Data.Tools.IBMObjects;

using IBM.Data.Tools.db2vcxml;


namespace IBM.Data.Tools.Provider.Informix
{
    public class DataConnIfx : DataConn
    {
        
        
        // Explicit default constructor
        
        public DataConnIfx()
        {
        }
        
        
        
        
        
        // Parameterized constructor
        
        public DataConnIfx(VSConnection vsConn, string dbPlatformName, string dbPlatformVersion)
            : 
                base(vsConn, dbPlatformName, dbPlatformVersion)
        {
        }
        
        
        
        
        
        // InitializeModelConnection: copies this object to model
        
        public override void InitializeModelConnection(ref ModelConnection modelConn)
        {
            // A null model connection is rejected with ArgumentException before the base class
            // sees it.
            if (modelConn == null)
                throw new ArgumentException("InitializeModelConnection");
            
            // first call to base
            base.InitializeModelConnection(ref modelConn);
            
            // These run after the base call, so they are the last values this method writes to
            // modelConn.
            modelConn.SetTimeout(this.Timeout);
            
            modelConn.CurrentSchema = this.CurrentSchema;
        }
        
        int timeout;
        [XmlAttribute("TIMEOUT", DataType = "int")]
        public int Timeout
        {
            
            get
            {
                return this.timeout;
            }
            set
            {
                this.timeout = value;
            }
        }
        
        string m_CurrentSchema;
        /// <summary>
        /// Excluded from XML, so a deserialized instance has a null CurrentSchema until code sets
        /// it.
        /// </summary>
        [XmlIgnore()]
        public string CurrentSchema
        {
            
            get
            {
                return this.m_CurrentSchema;
            }
            set
            {
                this.m_CurrentSchema = value;
            }
        }
    }
}
