/*
 * Sends customer-record create and update requests to a host over TCP as fixed-width binary
 * messages whose layouts come from SQL tables, then reads the reply's response code and
 * description. CIFCreation drives the whole exchange: GetMbaseTransaction supplies the
 * transaction's lengths and header settings, and CreateInputMessage fills a 666-byte header from
 * GetTransactionHeader rows and a body from GetInputFormat rows. ConvertData encodes each field as
 * code page 20838 text, a byte-reversed Int32 or packed decimal, and ConvertDataResponseCheckError
 * decodes reply fields the same ways. One lazily created instance holds the Message text shared
 * across calls. Host, port and timeouts are read from appSettings on every access.
 */
using SolutionUtility;
using SQLDataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace MBaseAccess
{
    /// <summary>
    /// Sealed, with a private constructor, so Instance is the only way to obtain an object and call
    /// the members below.
    /// </summary>
    public sealed class MBasePOCSingleton
    {
        /// <summary>
        /// Stays null until Instance is first read, and is then shared by every caller in the
        /// process.
        /// </summary>
        private static MBasePOCSingleton mbase = null;

        /// <summary>
        /// Code page encodings such as 20838 are not built in on .NET Core, so registering
        /// CodePagesEncodingProvider is what lets GetEncoding(20838) succeed. Every method needs an
        /// instance first, so registration always happens before any text conversion runs.
        /// </summary>
        private MBasePOCSingleton() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public static MBasePOCSingleton Instance
        {
            get
            {
                // The object is created on the first read and the same one is returned on every
                // later read.
                if (mbase == null)
                {
                    mbase = new MBasePOCSingleton();
                }
                return mbase;
            }

        }

        /// <summary>
        /// Set only by CIFCreation, on a host-reported error or a failed connection. Nothing in
        /// this class resets it, so text from an earlier failure stays until it is overwritten.
        /// Callers should read it right after a null result.
        /// </summary>
        public string Message { get; set; } = string.Empty;
        private int ReceiveBufferSize { get { return 1519; } }
        /// <summary>
        /// Milliseconds, as TcpClient expects, read from the key spelled "RecieveTimeOut". A
        /// missing key makes ToString on null throw, and a non-numeric value makes Convert.ToInt32
        /// throw. Both land in the catch and give 10000. Because the value is re-read on every
        /// access, a config change applies to the next client created.
        /// </summary>
        private int ReceiveTimeout
        {
            get
            {
                try
                {
                    return Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["RecieveTimeOut"].ToString());
                }
                catch
                {
                    return 10000;
                }
            }
        }
        /// <summary>
        /// Same rules as ReceiveTimeout: the "SendTimeOut" key in milliseconds, with 10000 when the
        /// key is missing or not a number.
        /// </summary>
        private int SendTimeout
        {
            get
            {
                try
                {
                    return Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SendTimeOut"].ToString());
                }
                catch
                {
                    return 10000;
                }
            }
        }

        /// <summary>
        /// Unlike the timeouts, there is no default here. A missing key is rethrown as an Exception
        /// whose text ends with the original message. It is read again on every use, including
        /// inside log lines, so a throw can also come from a logging call.
        /// </summary>
        public string ServerHost
        {
            get
            {
                try
                {
                    return System.Configuration.ConfigurationManager.AppSettings["ServerIP"].ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception("Please enter server host (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// A missing key, a non-numeric value or one outside Int32 range is rethrown as an
        /// Exception with the original message appended.
        /// </summary>
        public int ServerPort
        {
            get
            {
                try
                {
                    return Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ServerPort"].ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Please enter server port (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// Every offset depends on this value: request size is this plus InputLength, body field
        /// positions are shifted by it, and the reply buffer and response field offsets start after
        /// it. Changing it moves every field in both directions.
        /// </summary>
        public int HeaderMessageLength = 666; //Fix length 666 byte

        /// <summary>
        /// Only checks that the host accepts a connection. It returns null for a null citizenID, on
        /// a failed connect, or on any exception (a null mBaseMessage included), each case logged.
        /// On success it closes the connection and returns a new response object that nothing here
        /// fills from the host.
        /// </summary>
        public Entity.VerifyCitizenIDResponse VerifyCitizenID(Entity.VerifyCitizenID citizenID, Entity.MBaseMessage mBaseMessage)
        {
            if (citizenID == null) return null;

            Entity.VerifyCitizenIDResponse response = new Entity.VerifyCitizenIDResponse();
            TcpClient client = null;

            try
            {
                // The buffer is sized from the caller's header lengths; for example 666 +
                // InputLength 300 + ResponseLength 500 gives 1466 bytes.
                client = new TcpClient()
                {
                    ReceiveBufferSize = HeaderMessageLength + mBaseMessage.Header.InputLength + mBaseMessage.Header.ResponseLength,
                    ReceiveTimeout = ReceiveTimeout,
                    SendTimeout = SendTimeout
                };

                if (!client.Connected)
                {
                    client.Connect(ServerHost, ServerPort);
                }

                // Connect throws on failure rather than returning quietly, so most failures reach
                // the catch below. This branch logs the host name for the case where no exception
                // was raised.
                if (!client.Connected)
                {
                    Logging.WriteLog("Cannot connect to " + ServerHost);
                    return null;
                }
                client.Close();
            }
            catch (Exception ex)
            {
                Logging.WriteLog(ex.Message);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so the client is
                // always closed.
                if (client != null)
                {
                    client.Close();
                }

            }

            return response;
        }


        /// <summary>
        /// Results: null when the transaction code has no row, or when the host returns a non-blank
        /// description (Message is set). It throws when the connection fails or any later step
        /// throws. Otherwise it returns the response object created at the start. Steps: fetch the
        /// transaction row, connect, build and write the request, read one reply buffer, then
        /// decode the response code and description at fixed offsets.
        /// </summary>
        public Entity.CIFAccountResponse CIFCreation(Entity.CIFAccount oCif, string transactionCode, string TerminalId, string ReferenceNumber, string AS400UserId, string BranchNumber, string ClientDate, string ClientTime)
        {
            Entity.CIFAccountResponse response = new Entity.CIFAccountResponse();

            // This row supplies InputLength and ResponseLength here, and the header values
            // CreateInputMessage copies into the request.
            DataRow MbaseHeader = GetMbaseTransaction(transactionCode);

            if (MbaseHeader == null) return null;

            // Convert.ToInt16 throws OverflowException for values above 32767. This sits outside
            // any try, so the exception reaches the caller directly.
            int InputLength = Convert.ToInt16(MbaseHeader["InputLength"]);
            int ResponseLength = Convert.ToInt16(MbaseHeader["ResponseLength"]);

            TcpClient tcpclnt = new TcpClient();
            // Same total as DataLength below, so the socket is asked to buffer a full reply:
            // header, echoed input and response.
            tcpclnt.ReceiveBufferSize = HeaderMessageLength + InputLength + ResponseLength;
            tcpclnt.ReceiveTimeout = ReceiveTimeout;
            tcpclnt.SendTimeout = SendTimeout;

            try
            {
                // Reading ServerHost or ServerPort here can throw the configuration Exception.
                // That is caught below and rethrown with the "Host cannot connect to server"
                // wording.
                Logging.WriteLog("> Connect [Host:" + ServerHost + "] [Port:" + ServerPort.ToString() + "]");
                if (!tcpclnt.Connected)
                {
                    tcpclnt.Connect(ServerHost, ServerPort);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteLog("> Exception:" + ex.Message);
                // ServerHost is read again inside this message. If the host setting is what
                // failed, this line throws that configuration Exception instead of the wrapped
                // one.
                throw new Exception("Host cannot connect to server " + ServerHost + " : " + ex.Message);
            }


            try
            {
                // Connect throws rather than leaving the client unconnected, so the else branch
                // covers only a connect that returned without error yet left no connection.
                if (tcpclnt.Connected)
                {
                    Logging.WriteLog("> Connected");
                    Stream stm = tcpclnt.GetStream();

                    Logging.WriteLog("> Create Input Message");
                    // The whole request is built before anything is written. A field conversion
                    // error throws here and no bytes reach the host.
                    byte[] request = CreateInputMessage(MbaseHeader, oCif, TerminalId, ReferenceNumber, AS400UserId, BranchNumber, ClientDate, ClientTime);

                    Logging.WriteLog("> Write Stream [Length:" + request.Length.ToString() + "]");
                    stm.Write(request, 0, request.Length);
                    stm.Flush();

                    // The read buffer is sized for header, echoed input and response together, as
                    // set in ReceiveBufferSize above, which the socket may report back larger. A
                    // single Read may return fewer bytes than this.
                    int DataLength = HeaderMessageLength + InputLength + ResponseLength;
                    Logging.WriteLog("> Read Stream [Length:" + DataLength.ToString() + "]");
                    byte[] allData = new byte[DataLength];
                    // A single Read fills what has arrived so far. Bytes the host has not sent
                    // stay zero, and an all-zero description later decodes as "Unidentify error.".
                    stm.Read(allData, 0, DataLength);
                    // Fetched after the reply is read. If the query fails, the table comes back as
                    // ExecuteSql left it after logging.
                    DataTable responseData = GetResponseFormat(transactionCode);

                    #region "Parsing"
                    bool isEmpty = false;
                    if (string.IsNullOrEmpty(allData.ToString().Trim()))
                    {
                        isEmpty = true;
                    }

                    if (!isEmpty)
                    {
                        // Indices are zero-based positions in the whole reply, header included:
                        // 341 to 347 inclusive is 7 bytes and 348 to 397 is 50 bytes, matching the
                        // array sizes.
                        byte[] DataResCode = new byte[7]; // Response Code 341 - 347
                        byte[] DataResDesc = new byte[50]; // Response Description  348 - 397

                        int RsIndex = 0;
                        // Each loop copies its inclusive range into its own array, so the decoder
                        // below works on offsets starting at 0.
                        for (int i = 341; i <= 347; i++) { DataResCode[RsIndex] = allData[i]; RsIndex++; }

                        RsIndex = 0;
                        for (int i = 348; i <= 397; i++) { DataResDesc[RsIndex] = allData[i]; RsIndex++; }

                        // endIndex is inclusive, so 0..6 covers all 7 bytes and 0..49 all 50. Type
                        // A means an all-zero field decodes to "Unidentify error." instead of
                        // text.
                        string ResCode = ConvertDataResponseCheckError(DataResCode, 0, 6, DataType.A);
                        string ResDesc = ConvertDataResponseCheckError(DataResDesc, 0, 49, DataType.A);

                        Logging.WriteLog("> [Response Code:" + ResCode + "] [Response Desc:" + ResDesc + "]");

                        // Success is judged on the description alone, not the code. Any non-blank
                        // description, including the all-zero "Unidentify error." placeholder,
                        // returns null with Message set, for example "Create CIF Detail Error : "
                        // then the code and description. The same wording is used for every
                        // transaction code passed in.
                        if (ResDesc.Trim() != string.Empty)
                        {
                            Message = "Create CIF Detail Error : " + ResCode + " " + ResDesc;
                            return null;
                        }

                        Logging.WriteLog("> Write Response");
                        // Each response format row gives one field's 1-based, inclusive StartIndex
                        // and EndIndex within the response body, together with a DataType letter.
                        for (int i = 0; i < responseData.Rows.Count; i++)
                        {
                            #region "Find Response Property"

                            DataRow dr = responseData.Rows[i];

                            // Subtracting 1 makes the positions zero-based, and adding the header
                            // length places them in the full reply: StartIndex 1 and EndIndex 10
                            // become 666 and 675.
                            int _startDataIndex = Convert.ToInt32(dr["StartIndex"]) - 1;
                            int _endDataIndex = Convert.ToInt32(dr["EndIndex"]) - 1;
                            string _type = dr["DataType"].ToString();

                            _startDataIndex = HeaderMessageLength + _startDataIndex;
                            _endDataIndex = HeaderMessageLength + _endDataIndex;

                            if (_type == "B" || _type == "A") { }

                            else if (_type == "P")
                            {

                            }

                            #endregion

                        }


                    }
                    #endregion "Parsing"

                }
                else
                {
                    // Reached only when Connect returned without throwing yet the client reports
                    // no connection.
                    Message = "Host cannot connect to server " + ServerHost;
                }
                tcpclnt.Close();

            }
            catch (Exception ex)
            {
                // Rethrows to the caller, and the finally still closes the client first.
                throw ex;
            }
            finally
            {
                // Runs on every path. It also follows the Close above on the success path, so the
                // client is closed even after an early return.
                tcpclnt.Close();
            }

            return response;
        }

        /// <summary>
        /// Copies the inclusive range startIndex..endIndex out of allData, then decodes it by type.
        /// A and S become code page 20838 text, with an all-zero A field turned into "Unidentify
        /// error.". B becomes hyphenated hex of the reversed bytes. Any other type is read as
        /// packed decimal text with an optional minus sign.
        /// </summary>
        private string ConvertDataResponseCheckError(byte[] allData, int startIndex, int endIndex, DataType type)
        {
            // Inclusive length: 0..6 gives 7 bytes. Indices past the end of allData throw
            // IndexOutOfRangeException in the copy loop.
            byte[] data = new byte[endIndex - startIndex + 1];
            for (int i = 0; i < data.Length; i++) { data[i] = allData[startIndex + i]; }

            if (type == DataType.A || type == DataType.S)
            {
                if (type == DataType.A) //AZ
                {
                    // Only type A gets this check: a field that is zero in every byte is treated
                    // as empty and reported with fixed text instead of decoded characters.
                    bool hasValue = false;
                    foreach (byte item in data)
                    {
                        if (item != 0) { hasValue = true; break; }
                    }
                    if (!hasValue) { return "Unidentify error."; }
                }
                // An S field, or an A field with any non-zero byte, is decoded whole, including
                // trailing padding. Callers trim where needed.
                return System.Text.Encoding.GetEncoding(20838).GetString(data); //EBCDIC
            }
            else if (type == DataType.B)
            {
                // The bytes are reversed and then written as hyphen-separated hex: 00 00 01 02
                // becomes "02-01-00-00".
                Array.Reverse(data);
                return BitConverter.ToString(data);
            }
            else
            {
                // Packed decimal: each byte gives two hex digits, so 12 3D becomes "123D" before
                // the sign is split off.
                StringBuilder hex = new StringBuilder();
                foreach (byte item in data)
                {
                    hex.Append(item.ToString("X2"));
                }

                string hexData = hex.ToString();
                // The last hex digit is the sign and is removed. Only "D" adds a minus; any other
                // digit leaves the number positive. Leading zeros stay: 00 12 3D gives "-00123",
                // and 12 3F gives "123".
                string sign = hexData.Substring(hexData.Length - 1);
                hexData = hexData.Substring(0, hexData.Length - 1);
                if (sign.ToUpper() == "D") { hexData = "-" + hexData; }
                hex = null;
                return hexData;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted literal it is pasted
        /// into: O'Neil becomes O''Neil. A null input returns null, which string concatenation
        /// treats as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the stored procedure with 'R' for the transaction's response layout. On failure it
        /// logs the error and still returns dt as ExecuteSql left it.
        /// </summary>
        private DataTable GetResponseFormat(string transactionCode)
        {
            DataTable dt = null;
            try
            {
                // transactionCode is escaped before it is concatenated into the command text.
                string query = "exec mbase_getMessage 'R','" + EscapeSql(transactionCode) + "'";

                string error;
                if (!SQLSingleton.Instance.ExecuteSql(query, out dt, out error))
                {
                    Logging.WriteLog("[GetResponseFormat:" + error + "]");
                }
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Builds the full request as one byte array of HeaderMessageLength + InputLength bytes.
        /// Header rows are written at their own 1-based positions, then body rows at positions
        /// shifted past the header. Each field's DefaultValue text is encoded by ConvertData
        /// according to the row's DataType letter.
        /// </summary>
        private byte[] CreateInputMessage(DataRow MbaseHeader, Entity.CIFAccount oCif, string terminalId, string referenceNumber, string aS400UserId, string branchNumber, string clientDate, string clientTime)
        {
            try
            {
                int i;
                int x, start, end;
                string data;

                string transactionCode = MbaseHeader["MBaseTranCode"].ToString();
                string scenarioNumber = MbaseHeader["ScenarioNumber"].ToString();
                string actionMode = MbaseHeader["ActionMode"].ToString();
                string transactionMode = MbaseHeader["TransactionMode"].ToString();
                string numberOfRetrieve = MbaseHeader["NoOfRecToRetrieve"].ToString();
                string inputLength = MbaseHeader["InputLength"].ToString();
                string responseLength = MbaseHeader["ResponseLength"].ToString();

                // For example, InputLength 300 gives 666 + 300 = 966 bytes. Convert.ToInt16 throws
                // above 32767.
                int RqMsgLength = HeaderMessageLength + Convert.ToInt16(inputLength);

                Logging.WriteLog("> Request Msg Length:" + RqMsgLength.ToString());

                // A new array is all zeros, so any byte that no format row covers is sent as 0x00.
                byte[] RqByte = new byte[RqMsgLength];
                DataTable dtRqFormat;
                // Header rows come back with runtime values (length, host, port, codes, user,
                // terminal, branch, date, time) already placed in DefaultValue.
                DataTable dtHeaderRqFormat = GetTransactionHeader(RqMsgLength, scenarioNumber, transactionCode, terminalId, actionMode, transactionMode, numberOfRetrieve, referenceNumber, branchNumber, aS400UserId, clientDate, clientTime);

                #region "Create Transaction Header"
                for (i = 0; i < dtHeaderRqFormat.Rows.Count; i++)
                {
                    DataRow dr = dtHeaderRqFormat.Rows[i];

                    // Header positions are 1-based and inclusive over the whole request, so
                    // StartIndex 1 and EndIndex 4 fill array indices 0 through 3.
                    start = Convert.ToInt16(dr["StartIndex"]);
                    end = Convert.ToInt16(dr["EndIndex"]);
                    data = dr["DefaultValue"].ToString();

                    DataType convertDataType = DataType.A;
                    // ToUpper makes the match case-insensitive. Any letter other than B, P or S,
                    // including A, is encoded as text.
                    switch (dr["DataType"].ToString().ToUpper())
                    {
                        case "B": { convertDataType = DataType.B; break; };
                        case "P":
                            {
                                convertDataType = DataType.P;
                                // An empty packed value would make Convert.ToInt32 throw in
                                // ConvertData. "0" instead encodes as zero digits with the sign
                                // nibble, right-aligned in zero bytes.
                                if (data == string.Empty) { data = "0"; }
                                break;
                            };
                        case "S":
                            {
                                convertDataType = DataType.S;
                                // An empty zoned value becomes "0", which ConvertData then pads
                                // with '0' characters instead of spaces, for example "00000" for a
                                // 5-byte field.
                                if (data == string.Empty) { data = "0"; }
                                break;
                            };
                    }

                    // byteData must hold at least end - start + 1 bytes or the copy throws
                    // IndexOutOfRangeException. Bytes beyond that count are dropped, so text
                    // longer than its field is cut to the leading bytes.
                    byte[] byteData = ConvertData(data, start, end, convertDataType); x = 0;
                    for (int j = start - 1; j < end; j++) { RqByte[j] = byteData[x]; x++; }
                }
                #endregion "Create Transaction Header"

                // Body rows come back with DefaultValue replaced from oCif for the fields that
                // transaction code maps.
                dtRqFormat = GetInputFormat(transactionCode, oCif);

                #region "Fill Data"
                for (i = 0; i < dtRqFormat.Rows.Count; i++)
                {
                    DataRow dr = dtRqFormat.Rows[i];

                    // Body positions are 1-based within the body, so adding the header length
                    // places them after the header: StartIndex 1 and EndIndex 10 become 667 and
                    // 676, which fill array indices 666 through 675.
                    start = Convert.ToInt16(dr["StartIndex"]) + HeaderMessageLength;
                    end = Convert.ToInt16(dr["EndIndex"]) + HeaderMessageLength;
                    data = dr["DefaultValue"].ToString();
                    #region "Set Input Property"
                    DataType convertDataType = DataType.A;
                    switch (dr["DataType"].ToString().ToUpper())
                    {
                        case "B": { convertDataType = DataType.B; break; };
                        case "P":
                            {
                                convertDataType = DataType.P;
                                if (data == "") { data = "0"; }
                                break;
                            };
                        case "S":
                            {
                                convertDataType = DataType.S;
                                if (data == "") { data = "0"; }
                                break;
                            };
                    }
                    #endregion "Set Input Property"

                    byte[] byteData = ConvertData(data, start, end, convertDataType); x = 0;
                    for (int j = start - 1; j < end; j++) { RqByte[j] = byteData[x]; x++; }
                }
                #endregion "Fill Data"


                // Any part of the body not covered by a row stays zero-filled, as noted at the
                // array's creation.
                return RqByte;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the 'I' input layout for the transaction code and overwrites each row's
        /// DefaultValue with the matching oCifCre property, chosen by FieldName. Rows whose
        /// FieldName has no case keep the default stored in the database. Codes 1722 and 1732 are
        /// mapped; any other code that has rows returns null instead of a table.
        /// </summary>
        private DataTable GetInputFormat(string transactionCode, Entity.CIFAccount oCifCre)
        {
            try
            {
                // The escaped transaction code is pasted into the procedure call as a quoted
                // literal.
                string query = "exec mbase_getMessage 'I','" + EscapeSql(transactionCode) + "'";

                string error;
                DataTable dt;
                if (SQLSingleton.Instance.ExecuteSql(query, out dt, out error))
                {
                    if (dt.Rows.Count > 0)
                    {
                        #region "Set Input Property"

                        // SetField with a null property value stores DBNull. DBNull's ToString is
                        // "", so in CreateInputMessage a null text field is padded with spaces and
                        // a null P or S field becomes "0".
                        if (transactionCode == "1722") //GENERATE CIS WHEN ADD CIF
                        {

                            // Each row is modified in place, so the returned table carries the
                            // caller's values straight into CreateInputMessage.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                DataRow dr = dt.Rows[i];

                                string property = dr["FieldName"].ToString();
                                switch (property)
                                {

                                    ////CIF CREATE
                                    case "TCFTTIT":
                                        dr.SetField("DefaultValue", oCifCre.TCFTTIT);
                                        break;

                                    case "TCFNA1":
                                        dr.SetField("DefaultValue", oCifCre.TCFNA1);
                                        break;

                                    case "TCFNA1A":
                                        dr.SetField("DefaultValue", oCifCre.TCFNA1A);
                                        break;

                                    case "TCFETIT":
                                        dr.SetField("DefaultValue", oCifCre.TCFETIT);
                                        break;

                                    case "TCFASN1":
                                        dr.SetField("DefaultValue", oCifCre.TCFASN1);
                                        break;

                                    case "TCFASN2":
                                        dr.SetField("DefaultValue", oCifCre.TCFASN2);
                                        break;

                                    case "CFSSNO":
                                        dr.SetField("DefaultValue", oCifCre.CFSSNO);
                                        break;

                                    case "CFSSCD":
                                        dr.SetField("DefaultValue", oCifCre.CFSSCD);
                                        break;

                                    case "CFCIDT":
                                        dr.SetField("DefaultValue", oCifCre.CFCIDT);
                                        break;

                                    case "BTCTYP":
                                        dr.SetField("DefaultValue", oCifCre.BTCTYP);
                                        break;

                                    case "BTMBTY":
                                        dr.SetField("DefaultValue", oCifCre.BTMBTY);
                                        break;

                                    case "CFBRNN":
                                        dr.SetField("DefaultValue", oCifCre.CFBRNN);
                                        break;

                                    case "CFCOST":
                                        dr.SetField("DefaultValue", oCifCre.CFCOST);
                                        break;

                                    case "CFOFFR":
                                        dr.SetField("DefaultValue", oCifCre.CFOFFR);
                                        break;

                                    case "CFBIR8":
                                        dr.SetField("DefaultValue", oCifCre.CFBIR8);
                                        break;

                                    case "CFRESD":
                                        dr.SetField("DefaultValue", oCifCre.CFRESD);
                                        break;

                                    case "CFCNTY":
                                        dr.SetField("DefaultValue", oCifCre.CFCNTY);
                                        break;

                                    case "CFCITZ":
                                        dr.SetField("DefaultValue", oCifCre.CFCITZ);
                                        break;

                                    case "CFRACE":
                                        dr.SetField("DefaultValue", oCifCre.CFRACE);
                                        break;

                                    case "CFINQC":
                                        dr.SetField("DefaultValue", oCifCre.CFINQC);
                                        break;

                                    case "CFEMPL":
                                        dr.SetField("DefaultValue", oCifCre.CFEMPL);
                                        break;

                                    case "CFHPHO":
                                        dr.SetField("DefaultValue", oCifCre.CFHPHO);
                                        break;

                                    case "CFBPHO":
                                        dr.SetField("DefaultValue", oCifCre.CFBPHO);
                                        break;

                                    case "CFBFHO":
                                        dr.SetField("DefaultValue", oCifCre.CFBFHO);
                                        break;

                                    case "CFSEX":
                                        dr.SetField("DefaultValue", oCifCre.CFSEX);
                                        break;

                                    case "CFSMSA":
                                        dr.SetField("DefaultValue", oCifCre.CFSMSA);
                                        break;

                                    case "CFBUST":
                                        dr.SetField("DefaultValue", oCifCre.CFBUST);
                                        break;

                                    case "CFSCLA":
                                        dr.SetField("DefaultValue", oCifCre.CFSCLA);
                                        break;

                                    case "CFCRAT":
                                        dr.SetField("DefaultValue", oCifCre.CFCRAT);
                                        break;

                                    case "CFGRUP":
                                        dr.SetField("DefaultValue", oCifCre.CFGRUP);
                                        break;

                                    case "CFCCYC":
                                        dr.SetField("DefaultValue", oCifCre.CFCCYC);
                                        break;

                                    case "CFTINS":
                                        dr.SetField("DefaultValue", oCifCre.CFTINS);
                                        break;

                                    case "CFWHCD":
                                        dr.SetField("DefaultValue", oCifCre.CFWHCD);
                                        break;

                                    case "CFWHPR":
                                        dr.SetField("DefaultValue", oCifCre.CFWHPR);
                                        break;

                                    case "CFINSC":
                                        dr.SetField("DefaultValue", oCifCre.CFINSC);
                                        break;

                                    case "CFVIPC":
                                        dr.SetField("DefaultValue", oCifCre.CFVIPC);
                                        break;

                                    case "CFDEAD":
                                        dr.SetField("DefaultValue", oCifCre.CFDEAD);
                                        break;

                                    case "CFBADA":
                                        dr.SetField("DefaultValue", oCifCre.CFBADA);
                                        break;

                                    case "CFHLDM":
                                        dr.SetField("DefaultValue", oCifCre.CFHLDM);
                                        break;

                                    case "CFFSD6":
                                        dr.SetField("DefaultValue", oCifCre.CFFSD6);
                                        break;

                                    case "CFSIC1":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC1);
                                        break;

                                    case "CFSIC2":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC2);
                                        break;

                                    case "CFSIC3":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC3);
                                        break;

                                    case "CFSIC4":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC4);
                                        break;

                                    case "CFSIC5":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC5);
                                        break;

                                    case "CFSIC6":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC6);
                                        break;

                                    case "CFSIC7":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC7);
                                        break;

                                    case "CFSIC8":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC8);
                                        break;

                                    case "CFUIC1":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC1);
                                        break;

                                    case "CFUIC2":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC2);
                                        break;

                                    case "CFUIC3":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC3);
                                        break;

                                    case "CFUIC4":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC4);
                                        break;

                                    case "CFUIC5":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC5);
                                        break;

                                    case "CFUIC6":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC6);
                                        break;

                                    case "CFUIC7":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC7);
                                        break;

                                    case "CFUIC8":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC8);
                                        break;

                                    case "CFRETN":
                                        dr.SetField("DefaultValue", oCifCre.CFRETN);
                                        break;
                                }

                            }
                        }
                        else if (transactionCode == "1732") // UPDATE CIF
                        {

                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                DataRow dr = dt.Rows[i];

                                string property = dr["FieldName"].ToString();
                                switch (property)
                                {

                                    ////CIF CREATE
                                    case "TCFTTIT":
                                        dr.SetField("DefaultValue", oCifCre.TCFTTIT);
                                        break;

                                    case "TCFNA1":
                                        dr.SetField("DefaultValue", oCifCre.TCFNA1);
                                        break;

                                    case "TCFNA1A":
                                        dr.SetField("DefaultValue", oCifCre.TCFNA1A);
                                        break;

                                    case "TCFETIT":
                                        dr.SetField("DefaultValue", oCifCre.TCFETIT);
                                        break;

                                    case "TCFASN1":
                                        dr.SetField("DefaultValue", oCifCre.TCFASN1);
                                        break;

                                    case "TCFASN2":
                                        dr.SetField("DefaultValue", oCifCre.TCFASN2);
                                        break;

                                    case "CFSSNO":
                                        dr.SetField("DefaultValue", oCifCre.CFSSNO);
                                        break;

                                    case "CFSSCD":
                                        dr.SetField("DefaultValue", oCifCre.CFSSCD);
                                        break;

                                    case "CFCIDT":
                                        dr.SetField("DefaultValue", oCifCre.CFCIDT);
                                        break;

                                    case "BTCTYP":
                                        dr.SetField("DefaultValue", oCifCre.BTCTYP);
                                        break;

                                    case "BTMBTY":
                                        dr.SetField("DefaultValue", oCifCre.BTMBTY);
                                        break;

                                    case "CFBRNN":
                                        dr.SetField("DefaultValue", oCifCre.CFBRNN);
                                        break;

                                    case "CFCOST":
                                        dr.SetField("DefaultValue", oCifCre.CFCOST);
                                        break;

                                    case "CFOFFR":
                                        dr.SetField("DefaultValue", oCifCre.CFOFFR);
                                        break;

                                    case "CFBIR8":
                                        dr.SetField("DefaultValue", oCifCre.CFBIR8);
                                        break;

                                    case "CFRESD":
                                        dr.SetField("DefaultValue", oCifCre.CFRESD);
                                        break;

                                    case "CFCNTY":
                                        dr.SetField("DefaultValue", oCifCre.CFCNTY);
                                        break;

                                    case "CFCITZ":
                                        dr.SetField("DefaultValue", oCifCre.CFCITZ);
                                        break;

                                    case "CFRACE":
                                        dr.SetField("DefaultValue", oCifCre.CFRACE);
                                        break;

                                    case "CFINQC":
                                        dr.SetField("DefaultValue", oCifCre.CFINQC);
                                        break;

                                    case "CFEMPL":
                                        dr.SetField("DefaultValue", oCifCre.CFEMPL);
                                        break;

                                    case "CFHPHO":
                                        dr.SetField("DefaultValue", oCifCre.CFHPHO);
                                        break;

                                    case "CFBPHO":
                                        dr.SetField("DefaultValue", oCifCre.CFBPHO);
                                        break;

                                    case "CFBFHO":
                                        dr.SetField("DefaultValue", oCifCre.CFBFHO);
                                        break;

                                    case "CFSEX":
                                        dr.SetField("DefaultValue", oCifCre.CFSEX);
                                        break;

                                    case "CFSMSA":
                                        dr.SetField("DefaultValue", oCifCre.CFSMSA);
                                        break;

                                    case "CFBUST":
                                        dr.SetField("DefaultValue", oCifCre.CFBUST);
                                        break;

                                    case "CFSCLA":
                                        dr.SetField("DefaultValue", oCifCre.CFSCLA);
                                        break;

                                    case "CFCRAT":
                                        dr.SetField("DefaultValue", oCifCre.CFCRAT);
                                        break;

                                    case "CFGRUP":
                                        dr.SetField("DefaultValue", oCifCre.CFGRUP);
                                        break;

                                    case "CFCCYC":
                                        dr.SetField("DefaultValue", oCifCre.CFCCYC);
                                        break;

                                    case "CFTINS":
                                        dr.SetField("DefaultValue", oCifCre.CFTINS);
                                        break;

                                    case "CFWHCD":
                                        dr.SetField("DefaultValue", oCifCre.CFWHCD);
                                        break;

                                    case "CFWHPR":
                                        dr.SetField("DefaultValue", oCifCre.CFWHPR);
                                        break;

                                    case "CFINSC":
                                        dr.SetField("DefaultValue", oCifCre.CFINSC);
                                        break;

                                    case "CFVIPC":
                                        dr.SetField("DefaultValue", oCifCre.CFVIPC);
                                        break;

                                    case "CFDEAD":
                                        dr.SetField("DefaultValue", oCifCre.CFDEAD);
                                        break;

                                    case "CFBADA":
                                        dr.SetField("DefaultValue", oCifCre.CFBADA);
                                        break;

                                    case "CFHLDM":
                                        dr.SetField("DefaultValue", oCifCre.CFHLDM);
                                        break;

                                    case "CFFSD6":
                                        dr.SetField("DefaultValue", oCifCre.CFFSD6);
                                        break;

                                    case "CFSIC1":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC1);
                                        break;

                                    case "CFSIC2":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC2);
                                        break;

                                    case "CFSIC3":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC3);
                                        break;

                                    case "CFSIC4":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC4);
                                        break;

                                    case "CFSIC5":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC5);
                                        break;

                                    case "CFSIC6":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC6);
                                        break;

                                    case "CFSIC7":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC7);
                                        break;

                                    case "CFSIC8":
                                        dr.SetField("DefaultValue", oCifCre.CFSIC8);
                                        break;

                                    case "CFUIC1":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC1);
                                        break;

                                    case "CFUIC2":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC2);
                                        break;

                                    case "CFUIC3":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC3);
                                        break;

                                    case "CFUIC4":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC4);
                                        break;

                                    case "CFUIC5":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC5);
                                        break;

                                    case "CFUIC6":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC6);
                                        break;

                                    case "CFUIC7":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC7);
                                        break;

                                    case "CFUIC8":
                                        dr.SetField("DefaultValue", oCifCre.CFUIC8);
                                        break;

                                    case "CFRETN":
                                        dr.SetField("DefaultValue", oCifCre.CFRETN);
                                        break;

                                    ////Add More Columns for Update CIF Account
                                    //TRANSACTION HEADER
                                    case "SSCODE":
                                        dr.SetField("DefaultValue", oCifCre.SSCODE);
                                        break;

                                    case "ACTYPE":
                                        dr.SetField("DefaultValue", oCifCre.ACTYPE);
                                        break;

                                    case "TLBSRC":
                                        dr.SetField("DefaultValue", oCifCre.TLBSRC);
                                        break;

                                    //UPDATE CIF
                                    case "CRTAC":
                                        dr.SetField("DefaultValue", oCifCre.CRTAC);
                                        break;

                                    case "CFENA1":
                                        dr.SetField("DefaultValue", oCifCre.CFENA1);
                                        break;

                                    case "CBINCC":
                                        dr.SetField("DefaultValue", oCifCre.CBINCC);
                                        break;

                                    case "CFZTYP":
                                        dr.SetField("DefaultValue", oCifCre.CFZTYP);
                                        break;

                                    case "CFEDLV":
                                        dr.SetField("DefaultValue", oCifCre.CFEDLV);
                                        break;

                                    case "CFEADD":
                                        dr.SetField("DefaultValue", oCifCre.CFEADD);
                                        break;

                                    case "CFFHNO":
                                        dr.SetField("DefaultValue", oCifCre.CFFHNO);
                                        break;

                                    case "CFFVNO":
                                        dr.SetField("DefaultValue", oCifCre.CFFVNO);
                                        break;

                                    case "CFFBLD":
                                        dr.SetField("DefaultValue", oCifCre.CFFBLD);
                                        break;

                                    case "CFFALY":
                                        dr.SetField("DefaultValue", oCifCre.CFFALY);
                                        break;

                                    case "CFFLAN":
                                        dr.SetField("DefaultValue", oCifCre.CFFLAN);
                                        break;

                                    case "CFFRD":
                                        dr.SetField("DefaultValue", oCifCre.CFFRD);
                                        break;

                                    case "CCFDIS":
                                        dr.SetField("DefaultValue", oCifCre.CFFDIS);
                                        break;

                                    case "CFFCIT":
                                        dr.SetField("DefaultValue", oCifCre.CFFCIT);
                                        break;

                                    case "CFFST":
                                        dr.SetField("DefaultValue", oCifCre.CFFST);
                                        break;

                                    case "CFFZIP":
                                        dr.SetField("DefaultValue", oCifCre.CFFZIP);
                                        break;
                                }
                            }
                        }
                        else { return null; }

                        #endregion "Set Input Property"
                    }
                }
                else
                {
                    // The query failure is logged, and dt is still returned as ExecuteSql left it.
                    Logging.WriteLog("[GetInputFormat:" + error + "]");
                }

                // A successful query with no rows returns the empty table unchanged, so the fill
                // loop in CreateInputMessage writes nothing and the body stays zero bytes.
                return dt;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Encodes one field's text into bytes for positions startIndex..endIndex inclusive. A and
        /// S give code page 20838 text padded to length, B gives 4 bytes with the most significant
        /// first, and anything else gives packed decimal left-padded with zero bytes. It never
        /// shortens its output; the caller's copy loop does any cutting.
        /// </summary>
        private byte[] ConvertData(string data, int startIndex, int endIndex, DataType type)
        {
            // Inclusive length: start 667 and end 676 give 10.
            int Length = endIndex - startIndex + 1;
            if (type == DataType.A || type == DataType.S)
            {
                Encoding enc = System.Text.Encoding.GetEncoding(20838); //EBCDIC
                // Short text is padded to the field length: "AB" in 5 bytes becomes "AB" plus
                // three spaces. Only the exact string "0" pads with zeros, giving "00000". Longer
                // text is left whole.
                if (data.Length < Length) { data = data.PadRight(Length, (data == "0") ? '0' : ' '); }
                return enc.GetBytes(data);
            }
            else if (type == DataType.B)
            {
                // Convert.ToInt32 throws on empty or non-numeric text. BitConverter uses machine
                // order, which on a little-endian machine the reverse turns into
                // most-significant-first: 258 becomes 00 00 01 02. The output is always 4 bytes,
                // whatever the field length.
                byte[] newData = BitConverter.GetBytes(Convert.ToInt32(data));
                Array.Reverse(newData);
                return newData;
            }
            else
            {
                // Digits are produced from least significant upward and pushed onto a stack, so
                // ToArray, which yields pop order, returns the most significant byte first.
                Stack<byte> result = new Stack<byte>();
                int intData = Convert.ToInt32(data);
                byte packedByte;

                // The low nibble of the last byte holds the sign: 0x0D for negative, 0x0F
                // otherwise. This matches the "D" test when replies are decoded.
                if (intData < 0)
                {
                    packedByte = 0x0D;
                    intData = -intData;
                }
                else
                {
                    packedByte = 0x0F;
                }

                bool isOdd = false;
                // Trace for 123: 3 goes into the high nibble beside sign F and 0x3F is pushed, 2
                // starts a new byte, then 1 joins it as 0x12 and is pushed. The stack yields 12
                // 3F. Zero skips the loop and pushes 0F alone.
                while (intData != 0)
                {
                    if (isOdd)
                    {
                        packedByte = (byte)(intData % 10);
                    }
                    else
                    {
                        packedByte = (byte)(packedByte | ((intData % 10) << 4));
                    }

                    intData /= 10;
                    isOdd = !isOdd;

                    if (isOdd) { result.Push(packedByte); }
                }

                //For odd digit
                if (!isOdd) { result.Push(packedByte); }

                byte[] resultTemp = new byte[Length];
                // Fewer bytes than the field are right-aligned behind zero bytes: 12 3F in a
                // 3-byte field becomes 00 12 3F. A longer result is returned whole.
                if (result.ToArray().Length < Length)
                {
                    int counter = 0;
                    for (int i = 0; i < Length; i++)
                    {
                        // The first Length minus stack-size positions are zero, and the rest take
                        // the stack's bytes in pop order.
                        if (i < Length - result.ToArray().Length) { resultTemp[i] = 0x00; }
                        else
                        {
                            resultTemp[i] = result.ToArray()[counter];
                            counter++;
                        }

                    }
                }
                else { resultTemp = result.ToArray(); }
                return resultTemp;
            }

        }
        /// <summary>
        /// Reads every header row ('H', ordered by Seq) and fills DefaultValue for the fields that
        /// carry runtime values. Rows with no matching case keep their stored default. If the query
        /// fails, the error is logged and null is returned.
        /// </summary>
        private DataTable GetTransactionHeader(int rqMsgLength, string scenarioNumber, string transactionCode, string terminalId, string actionMode, string transactionMode, string numberOfRetrieve, string referenceNumber, string branchNumber, string aS400UserId, string clientDate, string clientTime)
        {
            // Positions come from each row's StartIndex and EndIndex, not from Seq, so Seq only
            // matters when ranges overlap: the later row's bytes overwrite the earlier one's in
            // CreateInputMessage.
            string query = "select * from mbase_msg where MessageType='H' order by Seq";

            string error;
            DataTable dt = null;
            if (!SQLSingleton.Instance.ExecuteSql(query, out dt, out error))
            {
                Logging.WriteLog("[GetTransactionHeader:" + error);
                return null;
            }
            else
            {
                int i;
                string field;
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    field = dr["FieldName"].ToString();

                    //"SKTMLEN" length - 4 เพราะ 4 คือ การนับ message length (SKTMLEN)
                    switch (field)
                    {
                        // For a 966-byte request this stores "962".
                        case "SKTMLEN": { dr.SetField("DefaultValue", (rqMsgLength - 4).ToString()); break; }
                        case "SKTDEVN": { dr.SetField("DefaultValue", ServerHost); break; }
                        // An int is stored here; CreateInputMessage reads it back with ToString,
                        // so it is encoded as text like the other fields.
                        case "SKTPORT": { dr.SetField("DefaultValue", ServerPort); break; }
                        case "I13SSNO": { dr.SetField("DefaultValue", scenarioNumber); break; }
                        // Paired names share one value, so both header fields carry the same
                        // transaction code, user and terminal.
                        case "I13TRCD": 
                        case "HDTXCD": { dr.SetField("DefaultValue", transactionCode); break; }
                        case "I13USER": 
                        case "HDUSID": { dr.SetField("DefaultValue", aS400UserId); break; }
                        case "HDACCD": { dr.SetField("DefaultValue", actionMode); break; }
                        case "HDTMOD": { dr.SetField("DefaultValue", transactionMode); break; }
                        case "HDNREC": { dr.SetField("DefaultValue", numberOfRetrieve); break; }
                        case "I13TMID": 
                        case "HDTMID": { dr.SetField("DefaultValue", terminalId); break; }
                        case "HDRNUM": { dr.SetField("DefaultValue", referenceNumber); break; }
                        // Left-padded with zeros to 5 characters: "12" becomes "00012", while
                        // longer values are kept whole. A null branchNumber throws
                        // NullReferenceException here.
                        case "HDBRNO": { dr.SetField("DefaultValue", branchNumber.PadLeft(5, '0')); break; }
                        case "HDDTIN": { dr.SetField("DefaultValue", clientDate); break; }
                        case "HDTMIN": { dr.SetField("DefaultValue", clientTime); break; }
                    }
                }

                return dt;
            }
        }

        /// <summary>
        /// Loads the single transaction row: lengths, scenario, modes and record count. A failed
        /// query returns null without logging, which makes CIFCreation return null.
        /// </summary>
        private DataRow GetMbaseTransaction(string transactionCode)
        {
            string error;
            // The escaped code is placed inside a quoted literal in the procedure call.
            string query = "exec mbase_getTransaction '" + EscapeSql(transactionCode) + "'";
            DataRow row;

            if (SQLSingleton.Instance.ExecuteSql(query, out row, out error))
            {
                return row;
            }
            else { return null; }
        }
    }
}
