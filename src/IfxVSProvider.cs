/*
 * Adapts the Informix ADO.NET client to the VSProvider base class so that generic code can work
 * with Informix connections, types and adapters. CreateConnection opens the connection if needed,
 * reads the server type and version, and hands them to VSConnectionManager to obtain a
 * VSConnection; the two-argument overload wraps it and returns null on any failure.
 * InitializeFeatureList and ConvertToDbType together fill the data type tables from the IfxType
 * enumeration. The CreateDA methods all start from CreateDataAdapter and then attach commands
 * generated by an IfxCommandBuilder. Each traced method writes both to a VSTrace switch and to
 * VsaiDB2Trace under the same function id.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Win32;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;
using System.Diagnostics;
using IBM.Data.Informix;

namespace IBM.Data.Tools.Provider.Informix
{
    public class IfxVSProvider : VSProvider
    {
        /// <summary>
        /// Function id passed as the first argument to every VsaiDB2Trace call in this class; the
        /// constants below are the data point codes passed as the second argument of FncData, one
        /// per distinct trace site.
        /// </summary>
        private const int IfxTraceId = 730;
        private const int IfxTraceNotValidConnection = 1;
        private const int IfxTraceInvalidServerType = 2;
        private const int IfxTraceInvalidServerVersion = 3;
        private const int IfxTraceServerVersion = 4;
        private const int IfxTraceConnectionFailed = 6;
        private const int IfxTraceStackTrace = 7;
        private const int IfxTraceNoConnection = 8;

        public IfxVSProvider()
            : base()
        {
            // Sets this component's trace switch to Info, which is the level the EnterIf and
            // ExitIf calls in this class test before writing.
            VSTrace.SetTraceLevel(VSComponent.IfxVSProvider, TraceLevel.Info);
            // Connection string keyword that the base class uses for the user id.
            this.UserIDProperty = "User ID";
        }        

        public override string GetValidateKey()
        {
            // Fixed key that identifies this provider as Informix to the base class.
            return "Informix";
        }

        /// <summary>
        /// Signs up all features supported by the provider.
        /// </summary>
        public override void SignUpFeatureList()
        {
            VSTrace.EnterIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceInfo);
            // The base list is filled first, and the three Informix-specific features are then set
            // on top of it.
            base.SignUpFeatureList();

            ListOfFeatures.SetFeature(ProviderFeature.SupportsActiveConnectScrollStatic, SupportEnum.True);
            ListOfFeatures.SetFeature(ProviderFeature.SupportsIDataAdapter, SupportEnum.True);
            ListOfFeatures.SetFeature(ProviderFeature.IsDotNetDataSource, SupportEnum.True);

            VSTrace.ExitIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceInfo);
        }        

        public override VSConnection CreateConnection(DbConnection dbConnection)
        {
            IfxConnection ifxConnection = null;
            VSConnection connection = null;
            bool bIsOpen = false;

            VSTrace.EnterIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceInfo);            
            VsaiDB2Trace.FncEntry(IfxTraceId);

            // A null connection skips all of this and reaches the ArgumentException in the else
            // branch.
            if (dbConnection != null)
            {
                ifxConnection = dbConnection as IfxConnection;

                // A connection from another provider is rejected here, outside the try block, so
                // the ArgumentException reaches the caller unwrapped.
                if (ifxConnection == null)
                {
                    VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError,  "CreateConnection: Could not cast DbConnection to IfxConnection");
                    VsaiDB2Trace.FncData(IfxTraceId, IfxTraceNotValidConnection,  "CreateConnection: Could not cast DbConnection to IfxConnection");
                    throw new ArgumentException("CreateConnection: Could not cast DbConnection to IfxConnection");
                }

                try
                {
                    string serverType = null;
                    string serverVersion = null;

                    // Only a closed connection is opened, and bIsOpen records that, so the finally
                    // block closes just what this method opened and leaves an already open
                    // connection open.
                    if (ifxConnection.State == ConnectionState.Closed)
                    {
                        ifxConnection.Open();
                        bIsOpen = true;
                    }
                    serverType = ifxConnection.ServerType;
                    serverVersion = ifxConnection.ServerVersion;

                    // Null and empty server types are both rejected; the exception thrown here is
                    // caught below and rethrown as a new CreateConnectionException with this one
                    // as its inner exception.
                    if (serverType != null)
                    {
                        if (serverType.Length == 0)
                        {
                            VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError,  "Could not get ServerType from IfxConnection");
                            VsaiDB2Trace.FncData(IfxTraceId, IfxTraceInvalidServerType,  "Could not get ServerType from IfxConnection");
                            throw new CreateConnectionException("Could not get ServerType from IfxConnection");
                        }
                    }
                    else
                    {
                        VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError,  "Could not get ServerType from IfxConnection");
                        VsaiDB2Trace.FncData(IfxTraceId, IfxTraceInvalidServerType,  "Could not get ServerType from IfxConnection");
                        throw new CreateConnectionException("Could not get ServerType from IfxConnection");
                    }

                    // The same null-or-empty rule applies to the server version, and its exception
                    // is wrapped the same way.
                    if (serverVersion != null)
                    {
                        if (serverVersion.Length == 0)
                        {
                            VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError,  "Could not get ServerVersion from IfxConnection");
                            VsaiDB2Trace.FncData(IfxTraceId, IfxTraceInvalidServerVersion,  "Could not get ServerVersion from IfxConnection");
                            throw new CreateConnectionException("Could not get ServerVersion from IfxConnection");
                        }
                    }
                    else
                    {
                        VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError,  "Could not get ServerVersion from IfxConnection");
                        VsaiDB2Trace.FncData(IfxTraceId, IfxTraceInvalidServerVersion,  "Could not get ServerVersion from IfxConnection");
                        throw new CreateConnectionException("Could not get ServerVersion from IfxConnection");
                    }                        

                    VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError, serverVersion);
                    VsaiDB2Trace.FncData(IfxTraceId, IfxTraceServerVersion, serverVersion);
                    // The manager selects the VSConnection from the server type and version pair,
                    // passing this provider and the Ifx connection along with them.
                    connection = VSConnectionManager.GetManager().GetConnection(serverType, serverVersion, this, ifxConnection);
                }
                catch (Exception e)
                {
                    VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError, "Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString());
                    VsaiDB2Trace.FncData(IfxTraceId, IfxTraceConnectionFailed, "Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString());
                    VsaiDB2Trace.FncData(IfxTraceId, IfxTraceStackTrace, e.StackTrace);
                    throw new CreateConnectionException("Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString(), e);
                }
                finally
                {
                    if (bIsOpen == true)
                    {
                        ifxConnection.Close();
                    }
                }

                // This check runs after the finally block, so a null result from the manager is
                // reported only after the connection has been closed.
                if (connection == null)
                {
                    VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceError, "Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString());
                    VsaiDB2Trace.FncData(IfxTraceId, IfxTraceNoConnection, "Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString());
                    throw new CreateConnectionException("Could not create VSConnection:" + this.ExtensionName + dbConnection.ToString());
                }
            }
            else
            {
                // This branch is traced under the general VSProvider switch rather than the
                // Informix one.
                VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.VSProvider).TraceError, "CreateConnection: DbConnection is null");
                throw new ArgumentException("CreateConnection: DbConnection is null");
            }

            VSTrace.ExitIf(VSTrace.GetTraceSwitch(VSComponent.IfxVSProvider).TraceInfo);
            return connection;
        }

        /// <summary>
        /// filterInfo is not used, and any exception from CreateConnection is swallowed, so a null
        /// return is the only sign of failure.
        /// </summary>
        public override VSConnection CreateConnection(DbConnection dbConnection, FilterInfo filterInfo)
        {
            VSConnection vsConn = null;

            try
            {
                vsConn = CreateConnection(dbConnection);
            }
            catch
            {
            }

            return vsConn;
        }

        protected override void InitializeFeatureList()
        {
            // Type.GetType returns null when the type cannot be resolved, and Enum.GetNames then
            // throws ArgumentNullException, so this method cannot succeed without the Informix
            // assembly.
            Type type = Type.GetType("IBM.Data.Informix.IfxType, IBM.Data.Informix, Version=3.50.0.2, Culture=neutral, PublicKeyToken=7c307b91aa13d208");
            string[] typeNames = Enum.GetNames(type);

            if (typeNames != null)
            {
                // Each IfxType name is registered as unsupported and given a VSDataTypeInfo built
                // from its converted DbType and the length of the name.
                foreach (string typeName in typeNames)
                {
                    this.ListOfDataTypeFeatures.Add(typeName, SupportEnum.False);
                    // ConvertToDbType throws VSDataTypeException if a name cannot be parsed, which
                    // stops initialization partway through the loop.
                    this.ListOfDataTypeInfoInst.Add(typeName, new VSDataTypeInfo(ConvertToDbType(typeName), typeName.Length));
                }
            }

            // The BYTE mappings are added after the base initialization, which maps BYTE to
            // DbType.Binary and to System.Byte[] in the two lookup tables.
            base.InitializeFeatureList();
            this.ListOfDatabaseTypeToDbTypeInst.Add("BYTE", DbType.Binary);
            this.ListOfDatabaseTypeToFWTypeInst.Add("BYTE", "System.Byte[]");
        }

        public override DbType ConvertToDbType(String ifxTypeName)
        {
            IfxType type;

            // Null and empty names are rejected before parsing.
            if ((ifxTypeName == null) || (ifxTypeName.Length == 0))
            {
                throw new ArgumentException("ConvertToDbType");
            }

            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric strings; an unknown
                // name makes it throw, and the catch below wraps that in VSDataTypeException.
                object enumValue = Enum.Parse(typeof(IfxType), ifxTypeName);

                if (enumValue == null)
                {
                    throw new VSDataTypeException("Could not ConvertToIfxType:  " + ifxTypeName);
                }

                type = (IfxType)enumValue;
            }
            catch (Exception e)
            {
                throw new VSDataTypeException("Could not ConvertToIfxType", e);
            }

            // The cast keeps the underlying integer value, so an IfxType member whose value is n
            // becomes the DbType member whose value is n.
            return (DbType)type;
        }

        public override VSDataAdapter CreateDataAdapter(VSCommand vsSelectCommand)
        {
            // The wrapped command is cast directly, so a command from another provider raises
            // InvalidCastException, and a null vsSelectCommand raises NullReferenceException.
            DbDataAdapter dbDataAdapter = new IfxDataAdapter((IfxCommand)vsSelectCommand.DbCommandInst);

            return new VSDataAdapter(dbDataAdapter, this);
        }

        public override VSDataAdapter CreateDASetAllCommands(VSCommand vsSelectCommand)
        {
            if (vsSelectCommand == null)
            {
                throw new ArgumentException("CreateDASetAllCommands");
            }

            VSDataAdapter vsDataAdapter = this.CreateDataAdapter(vsSelectCommand);

            // The command builder generates its SQL from the adapter's select command, so that
            // command must return key or unique column information for the update and delete
            // commands to be built.
            IfxCommandBuilder ifxCommandBuilder = new IfxCommandBuilder((IfxDataAdapter)vsDataAdapter.DbDataAdapterInst);
            // All three generated commands are attached to the same adapter, unlike the
            // single-command variants below.
            vsDataAdapter.DbDataAdapterInst.UpdateCommand = ifxCommandBuilder.GetUpdateCommand();
            vsDataAdapter.DbDataAdapterInst.InsertCommand = ifxCommandBuilder.GetInsertCommand();
            vsDataAdapter.DbDataAdapterInst.DeleteCommand = ifxCommandBuilder.GetDeleteCommand();

            return vsDataAdapter;
        }

        public override VSDataAdapter CreateDASetInsertCommand(VSCommand vsSelectCommand)
        {
            if (vsSelectCommand == null)
            {
                throw new ArgumentException("CreateDASetInsertCommand");
            }

            VSDataAdapter vsDataAdapter = this.CreateDataAdapter(vsSelectCommand);
            IfxCommandBuilder ifxCommandBuilder = new IfxCommandBuilder((IfxDataAdapter)vsDataAdapter.DbDataAdapterInst);
            // Only the insert command is generated and attached; the update and delete commands
            // are left unset.
            vsDataAdapter.DbDataAdapterInst.InsertCommand = ifxCommandBuilder.GetInsertCommand();
            return vsDataAdapter;
        }

        public override VSDataAdapter CreateDASetDeleteCommand(VSCommand vsSelectCommand)
        {
            if (vsSelectCommand == null)
            {
                throw new ArgumentException("CreateDASetDeleteCommand");
            }

            VSDataAdapter vsDataAdapter = this.CreateDataAdapter(vsSelectCommand);

            IfxCommandBuilder ifxCommandBuilder = new IfxCommandBuilder((IfxDataAdapter)vsDataAdapter.DbDataAdapterInst);
            // Only the delete command is generated and attached.
            vsDataAdapter.DbDataAdapterInst.DeleteCommand = ifxCommandBuilder.GetDeleteCommand();

            return vsDataAdapter;
        }

        public override VSDataAdapter CreateDASetUpdateCommand(VSCommand vsSelectCommand)
        {
            if (vsSelectCommand == null)
            {
                throw new ArgumentException("CreateDASetUpdateCommand");
            }

            VSDataAdapter vsDataAdapter = this.CreateDataAdapter(vsSelectCommand);
            IfxCommandBuilder ifxCommandBuilder = new IfxCommandBuilder((IfxDataAdapter)vsDataAdapter.DbDataAdapterInst);
            // Only the update command is generated and attached.
            vsDataAdapter.DbDataAdapterInst.UpdateCommand = ifxCommandBuilder.GetUpdateCommand();
            return vsDataAdapter;
        }

        public override void DeriveParameters(ref VSCommand vsCmd)
        {
            if (vsCmd == null)
            {
                throw new ArgumentException("DeriveResultSets");
            }

            // A null inner command or one that is not an IfxCommand leaves vsCmd unchanged without
            // raising an error.
            if (vsCmd.DbCommandInst != null)
            {
                IfxCommand ifxCommand = vsCmd.DbCommandInst as IfxCommand;

                if (ifxCommand == null)
                {
                    return;
                }

                // Fills the command's Parameters collection in place, which is why this method
                // needs an IfxCommand rather than a generic command.
                IfxCommandBuilder.DeriveParameters(ifxCommand);
            }
        }

        /// <summary>
        /// Verifies connectivity using the passed in connection string.
        /// </summary>
        /// <param name="connStr">connection string</param>
        /// <param name="errorString">error string returned if there is any</param>
        /// <returns>true if the connection succeeded</returns>
        public override bool TestConn(string connStr, out string errorString)
        {
            // errorString stays null on success, so callers can check either it or the return
            // value.
            errorString = null;
            bool bReturn = false;

            try
            {
                // The using block disposes the connection right after a successful Open, so the
                // test keeps no connection open.
                using (IfxConnection conn = new IfxConnection(connStr))
                {
                    conn.Open();                
                    // Set only after Open returns, so any exception leaves the result false.
                    bReturn = true;
                }
            }
            catch (IfxException e)
            {
                errorString = e.Message;
                bReturn = false;
            }
            catch (Exception e)
            {
                errorString = e.Message;
                bReturn = false;
            }

            return bReturn;
        }

    };
}
