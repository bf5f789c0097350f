/*
 * Serves one request and response exchange of a binary file-transfer protocol over a connected
 * socket. The peer asks for the map directory's file list, a directory change, a file download,
 * upload or removal, or a zipped diagnostics log, and the code answers with an ACK frame carrying
 * any payload or a NAK frame carrying an error code. Execute drives the exchange: ReceiveFrame
 * reads up to 1024 bytes at a time and hands them to ProcessFrame, a byte-at-a-time state machine
 * that fills RequestInfo until mIsReceiveComplete is set. BuildResponseFrame then writes the
 * header and the first slice of file data into ResponseInfo's 1024-byte frame, and SendFrame and
 * BuildFileDataFrame alternate until all file bytes are sent. Every integer on the wire is
 * big-endian, and every failure goes through FailTransaction, which records the error code that
 * BuildNak later sends.
 */
using System;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace WelvaZo.Core
{
    /// <summary>
    /// Holds one socket and one pair of reusable request and response records. Each call to Execute
    /// overwrites both records, so one instance can handle successive exchanges on the same
    /// connection, one at a time.
    /// </summary>
    public class LinkTransaction
    {
        /// <summary>
        /// The ordinal of each member equals the wire code used by RequestTypeToCode and
        /// RequestCodeToType, from GetFileList at 1 through GetErrorLog at 6. Code 0, or any
        /// unknown code, maps to Undefined, which ProcessFrame rejects.
        /// </summary>
        private enum RequestType 
        { 
            Undefined = 0, 
            GetFileList,        // Request list of files in current map directory.
            ChangeDirectory,    // Request to change to a different map subdirectory.
            GetFile,            // Request to get a map file.
            AddFile,            // Request to add a map file.
            RemoveFile,         // Request to remove a map file.
            GetErrorLog         // Request to get GMM error log file.
        }

        /// <summary>
        /// The numeric values are the same codes that ErrorTypeToCode writes into a NAK frame.
        /// Undefined means no error has been recorded, and BuildNak substitutes InvalidRequest for
        /// it.
        /// </summary>
        public enum ErrorType
        {
            Undefined = 0,
            Timeout = 1001,
            FileDoesNotExist = 1002,
            FileInUse = 1003,
            UnknownRequest = 1004,
            InvalidRequest = 1005,
            FileCreateError = 1006,
        }
        
        // A "request" message sent from client to server.
        private class RequestInfo
        {
            /// <summary>
            /// Size of the receive buffer. Each socket Receive call reads at most this many bytes,
            /// which may hold several fields or only part of one.
            /// </summary>
            public const UInt32 FrameBufSize = 1024;
            /// <summary>
            /// Byte widths of the fixed-size request fields on the wire. Each field has a matching
            /// buffer and byte counter, so a field split across two received frames is reassembled
            /// before it is parsed.
            /// </summary>
            public const UInt32 PreambleLen = 8;
            public const UInt32 RequestCodeLen = 2;
            public const UInt32 DataLengthLen = 8;
            public const UInt32 StringLengthLen = 2;
            public const UInt32 FileSizeLen = 8;

            /// <summary>
            /// Parsed request fields. The two name lengths come from the 2-byte length prefixes and
            /// decide when name collection stops.
            /// </summary>
            public RequestType mType;
            /// <summary>
            /// The declared payload length from the header. It is only stored, because later fields
            /// are bounded by their own length prefixes.
            /// </summary>
            public UInt64 mDataLength;
            public UInt16 mFileNameLength;
            public String mFileName;
            public UInt16 mDirectoryNameLength;
            public String mDirectoryName;
            /// <summary>
            /// Number of upload bytes announced by an AddFile request. Receiving stops as soon as
            /// mNumFileByesReceived reaches this value.
            /// </summary>
            public UInt64 mFileSize;

            /// <summary>
            /// Current step of the ProcessFrame state machine. It persists across frames, so
            /// parsing resumes exactly where the previous Receive ended.
            /// </summary>
            public RequestParseState mParseState;

            public byte[] mFrameBuf;            // Buffer for receiving request message from the client.
            public int mFrameLen;               // Length of the request frame that has been received.

            public byte[] mPreambleBuf;         // Buffer for parsing the preamble.
            /// <summary>
            /// Each counter like this one indexes into its field buffer and is compared with the
            /// field width to detect that the field is complete.
            /// </summary>
            public UInt32 mNumPreambleBytesReceived;
            public byte[] mRequestCodeBuf;      // Buffer for parsing the request code.
            public UInt32 mNumRequestCodeBytesReceived;
            public byte[] mDataLengthBuf;       // Buffer for parsing the data length.
            public UInt32 mNumDataLengthBytesReceived;
            /// <summary>
            /// Shared by the directory-name and file-name length prefixes, which works because the
            /// parse path of any request type passes through only one of those states.
            /// </summary>
            public byte[] mStringLengthBuf;     // Buffer for parsing a string length.
            public UInt32 mNumStringLengthBytesReceived;
            public byte[] mFileSizeBuf;         // Buffer for parsing the file size.
            public UInt32 mNumFileSizeBytesReceived;
            public BufferedFile mFile;          // The transferred file (for add file request).
            /// <summary>
            /// Name bytes collected so far. ProcessFrame compares these with mFileNameLength or
            /// mDirectoryNameLength to end the name.
            /// </summary>
            public UInt16 mNumFileNameBytesReceived;
            public UInt16 mNumDirectoryNameBytesReceived;
            /// <summary>
            /// Upload bytes written to mFile so far. Exceeding mFileSize fails the request with
            /// InvalidRequest.
            /// </summary>
            public UInt64 mNumFileByesReceived;

            /// <summary>
            /// mIsReceiveComplete ends the receive loop in Execute, whether the request succeeded
            /// or failed. mIsRequestValid decides between an ACK and a NAK in BuildResponseFrame.
            /// </summary>
            public bool mIsReceiveComplete;
            public bool mIsRequestValid;

            /// <summary>
            /// Buffers and the file object are allocated once here and only cleared by Reset, so
            /// the same RequestInfo is reused for every transaction.
            /// </summary>
            public RequestInfo()
            {
                mFrameBuf = new byte[FrameBufSize];
                mPreambleBuf = new byte[PreambleLen];
                mRequestCodeBuf = new byte[RequestCodeLen];
                mDataLengthBuf = new byte[DataLengthLen];
                mStringLengthBuf = new byte[StringLengthLen];
                mFileSizeBuf = new byte[FileSizeLen];
                mFile = new BufferedFile();

                Reset();
            }

            public void Reset()
            {
                // Closing first ensures that an upload cut short by a failed or timed-out
                // transaction releases its file before the counters describing it are cleared.
                CloseFile();

                mType = RequestType.Undefined;
                mDataLength = 0;
                mFileNameLength = 0;
                mFileName = "";
                mDirectoryNameLength = 0;
                mDirectoryName = "";
                mFileSize = 0;

                // Parsing always restarts at the preamble, so the next received byte must begin a
                // fresh request.
                mParseState = RequestParseState.GetPreamble;
                Array.Clear(mFrameBuf, 0, mFrameBuf.Length);
                mFrameLen = 0;
                Array.Clear(mPreambleBuf, 0, mPreambleBuf.Length);
                mNumPreambleBytesReceived = 0;
                Array.Clear(mRequestCodeBuf, 0, mRequestCodeBuf.Length);
                mNumRequestCodeBytesReceived = 0;
                Array.Clear(mDataLengthBuf, 0, mDataLengthBuf.Length);
                mNumDataLengthBytesReceived = 0;
                Array.Clear(mStringLengthBuf, 0, mStringLengthBuf.Length);
                mNumStringLengthBytesReceived = 0;
                Array.Clear(mFileSizeBuf, 0, mFileSizeBuf.Length);
                mNumFileSizeBytesReceived = 0;
                mNumFileNameBytesReceived = 0;
                mNumDirectoryNameBytesReceived = 0;
                mNumFileByesReceived = 0;

                mIsReceiveComplete = false;
                mIsRequestValid = false;
            }

            // Call when finished with the transferred file.
            public void CloseFile()
            {
                // The IsOpen guard lets CloseFile run both when an upload completes and again from
                // Reset without closing twice.
                if (mFile.IsOpen())
                    mFile.Close();
            }
        }

        // A "response" message sent from server to client.
        private class ResponseInfo
        {
            /// <summary>
            /// Every response frame, header included, must fit in this many bytes. File payloads
            /// larger than the space left are sent in further frames of up to 1024 bytes each.
            /// </summary>
            public const UInt32 FrameBufSize = 1024;

            /// <summary>
            /// mType and mError are echoed in the response header. mDataLength is the length value
            /// written right after the request code.
            /// </summary>
            public RequestType mType;
            public UInt64 mDataLength;
            public String mLocalFileName;   // File to transmit.
            /// <summary>
            /// Total bytes of mLocalFileName to send. SendFrame marks the response complete when
            /// mNumFileByesSent equals this value, so it is 0 for responses without a file.
            /// </summary>
            public UInt64 mFileSize;
            public ErrorType mError;

            public byte[] mFrameBuf;        // Buffer for message to client.
            public int mFrameLen;           // Length of the response frame.
            public MemoryMappedFile mFile;  // The file to transmit.
            public bool mIsFileTemp;        // True if mLocalFileName should be deleted when this object changes state/is reset.
            /// <summary>
            /// File bytes carried by the frame currently in mFrameBuf. SendFrame adds this to
            /// mNumFileByesSent only after the whole frame has gone out.
            /// </summary>
            public UInt32 mNumFileBytesInFrame;
            public UInt64 mNumFileByesSent;

            /// <summary>
            /// Set by SendFrame once all file bytes are sent; it ends the send loop in Execute.
            /// </summary>
            public bool mIsSendComplete;

            public ResponseInfo()
            {
                mFrameBuf = new byte[FrameBufSize];
                mFile = new MemoryMappedFile();

                Reset();
            }

            public void Reset()
            {
                // CloseFile must run before mLocalFileName and mIsFileTemp are cleared, because it
                // uses them to delete a temporary file left by the previous transaction.
                CloseFile();

                mType = RequestType.Undefined;
                mDataLength = 0;
                mLocalFileName = "";
                mFileSize = 0;
                mError = ErrorType.Undefined;

                Array.Clear(mFrameBuf, 0, mFrameBuf.Length);
                mFrameLen = 0;
                mIsFileTemp = false;
                mNumFileBytesInFrame = 0;
                mNumFileByesSent = 0;
                mIsSendComplete = false;
            }

            public void CloseFile()
            {
                if (mFile.IsOpen())
                    mFile.Close();
                                
                // Only the file list XML and the diagnostics zip set mIsFileTemp, so map files
                // served by GetFile are never deleted here.
                if (mIsFileTemp && mLocalFileName.Length > 0)
                    FileSysUtils.DeleteFile(mLocalFileName);
            }
        }

        /// <summary>
        /// Fixed 8-byte ASCII markers at the start of every frame. Requests must begin with
        /// PreambleReq, and responses start with PreambleAck on success or PreambleNak on failure.
        /// </summary>
        private const string PreambleReq = "GMMDMREQ";
        private const string PreambleAck = "GMMDMACK";
        private const string PreambleNak = "GMMDMNAK";

        /// <summary>
        /// Applied to every Select wait while receiving or sending. Select takes microseconds,
        /// hence the multiplication by 1000, which gives 3,000,000 microseconds, or 3 seconds.
        /// </summary>
        private const int RequestTimeoutMS = 3000;

        /// <summary>
        /// The steps follow wire order: preamble, request code and data length. Next comes either a
        /// directory name length and name, or a file name length and name. Uploads then add a file
        /// size and the file data.
        /// </summary>
        private enum RequestParseState 
        { 
            GetPreamble = 0, 
            GetRequestCode, 
            GetDataLength, 
            GetFileNameLength, 
            GetFileName, 
            GetDirectoryNameLength,
            GetDirectoryName, 
            GetFileSize,
            GetFileData,
            Done 
        }

        /// <summary>
        /// The connected socket is supplied by the caller; this class reads and writes it but never
        /// closes it.
        /// </summary>
        private Socket mSocket;
        private RequestInfo mRequestInfo;
        private ResponseInfo mResponseInfo;

        public LinkTransaction(Socket aSocket)         
        {
            mSocket = aSocket;

            mRequestInfo = new RequestInfo();
            mResponseInfo = new ResponseInfo();

            Reset();
        }

        /// <summary>
        /// Clears both records, closing any open transfer file and deleting any temporary response
        /// file first.
        /// </summary>
        public void Reset()
        {
            mRequestInfo.Reset();
            mResponseInfo.Reset();
        }

        // Execute the transaction: get the request, queue the response, and block until the response is complete.
        public void Execute()
        {                                    
            // Receive request from the client (block until done).
            Reset();
            // Reset runs first so that counters and buffers from a previous exchange on this
            // socket cannot leak into this one. The loop ends when the request is fully parsed, or
            // when FailTransaction has marked it complete after an error or timeout.
            while (!mRequestInfo.mIsReceiveComplete)
                ReceiveFrame();

            // Build response message.
            BuildResponseFrame();
            
            // Send response message (block until done).
            while (!mResponseInfo.mIsSendComplete)
            {
                // Each pass sends one whole frame and, if file bytes remain, refills the buffer
                // with the next slice. Example: a 2000-byte GetFile response first sends a 26-byte
                // header plus 998 file bytes, then a second frame with the remaining 1002 bytes,
                // after which mNumFileByesSent equals mFileSize and the loop ends.
                SendFrame();
                
                // Build the next file data frame (if necessary).
                if (mResponseInfo.mNumFileByesSent < mResponseInfo.mFileSize)
                    BuildFileDataFrame();
            }

            // Closes the source file and deletes it if it was temporary.
            mResponseInfo.CloseFile();
        }

        // If data is available on socket then it is received and available in mRequestInfo.mFrameBuf (up to a maximum expected amount to avoid overwriting buffer).
        private void ReceiveFrame()
        {
            // Select trims the list down to the sockets that are ready, so an empty list after the
            // call means the 3-second wait expired with no data.
            ArrayList lSocketList = new ArrayList();
            lSocketList.Add(mSocket);

            Socket.Select(lSocketList, null, null, RequestTimeoutMS * 1000);
            if (lSocketList.Count > 0)
            {
                // Reads whatever has arrived, up to the 1024-byte buffer. A request can span
                // several calls, which the persistent parse state in ProcessFrame accounts for.
                int lNumBytesReceived = mSocket.Receive(mRequestInfo.mFrameBuf);

                // A zero-byte read signals that the peer closed the connection. The exception
                // leaves Execute before any response is built.
                if (lNumBytesReceived == 0)
                {
                    // Receiving no data means the socket was closed.
                    throw new Exception("Socket closed"); 
                }

                // mFrameLen limits ProcessFrame to the bytes actually received; the rest of the
                // buffer may still hold older data.
                mRequestInfo.mFrameLen = lNumBytesReceived;
                ProcessFrame();
            }
            else
            {
                // A timeout marks the receive as complete with ErrorType.Timeout, so the client is
                // answered with a NAK instead of the server waiting further.
                FailTransaction(ErrorType.Timeout);
                return;
            }
        }

        // Send the current response frame in mResponseInfo.
        private void SendFrame()
        {
            // Offset of the next unsent byte. Send may accept only part of the frame, so the loop
            // sends again from here until all mFrameLen bytes are out.
            int lFrameIdx = 0;

            // Send the response frame.
            while (lFrameIdx < mResponseInfo.mFrameLen)
            {
                ArrayList lSocketList = new ArrayList();
                lSocketList.Add(mSocket);

                // Waits up to 3 seconds before each Send for the socket to accept more data.
                Socket.Select(null, lSocketList, null, RequestTimeoutMS * 1000);
                if (lSocketList.Count > 0)
                {
                    int lNumSent = mSocket.Send(mResponseInfo.mFrameBuf, lFrameIdx, mResponseInfo.mFrameLen - lFrameIdx, SocketFlags.None);
                    
                    // A Send that accepts zero bytes is treated as a closed connection and aborts
                    // the exchange with an exception.
                    if (lNumSent == 0)
                        throw new Exception("Socket closed");

                    lFrameIdx += lNumSent;
                }
                else
                {
                    FailTransaction(ErrorType.Timeout);
                    return;
                }
            }

            // File bytes are counted only after the full frame has been sent, so the file offset
            // that AddResponseFileData reads from next matches the bytes already handed to the
            // socket.
            mResponseInfo.mNumFileByesSent += mResponseInfo.mNumFileBytesInFrame;

            // For responses without a file both values are 0, so the first frame completes the
            // send.
            if (mResponseInfo.mNumFileByesSent == mResponseInfo.mFileSize)
                mResponseInfo.mIsSendComplete = true;
        }

        // Break out the current frame (in mRequestInfo.mFrameBuf) and update e.g. mRequestInfo.mRequestType.
        private void ProcessFrame()
        {
            // Any exception raised while parsing is caught below, so it does not propagate out of
            // ReceiveFrame.
            try
            {
                // Bytes are consumed one at a time, each dispatched on the current state, so a
                // field may start in one frame and finish in the next. GetFileData is the
                // exception: it writes the rest of the frame in one step and moves lBufIdx past
                // it.
                for (int lBufIdx = 0; lBufIdx < mRequestInfo.mFrameLen; lBufIdx++)
                {
                    byte lChar = mRequestInfo.mFrameBuf[lBufIdx];

                    switch (mRequestInfo.mParseState)
                    {
                        // Parse the preamble.
                        case RequestParseState.GetPreamble:
                            {
                                // The preamble is checked only once all 8 bytes are buffered. A
                                // mismatch fails with InvalidRequest, and the rest of the frame is
                                // not parsed.
                                mRequestInfo.mPreambleBuf[mRequestInfo.mNumPreambleBytesReceived++] = lChar;

                                if (mRequestInfo.mNumPreambleBytesReceived == RequestInfo.PreambleLen)
                                {
                                    if (IsPreambleValid())
                                        mRequestInfo.mParseState = RequestParseState.GetRequestCode;
                                    else
                                    {
                                        FailTransaction(ErrorType.InvalidRequest);
                                        return;
                                    }
                                }
                                
                                break;
                            }
                        
                        // Parse the request code.
                        case RequestParseState.GetRequestCode:
                            {
                                mRequestInfo.mRequestCodeBuf[mRequestInfo.mNumRequestCodeBytesReceived++] = lChar;
                                
                                if (mRequestInfo.mNumRequestCodeBytesReceived == RequestInfo.RequestCodeLen)
                                {
                                    // The code is big-endian: bytes 0x00 0x03 give code 3, which
                                    // RequestCodeToType maps to GetFile. Code 0, or anything above
                                    // 6, yields Undefined and fails the request.
                                    UInt16 lCode = ParseUInt16(mRequestInfo.mRequestCodeBuf, 0);
                                    mRequestInfo.mType = RequestCodeToType(lCode);
                                    if (mRequestInfo.mType != RequestType.Undefined)                                    
                                    {
                                        mRequestInfo.mParseState = RequestParseState.GetDataLength;
                                    }
                                    else
                                    {
                                        FailTransaction(ErrorType.InvalidRequest);
                                        return;
                                    }
                                }
                                
                                break;
                            }

                        // Parse the data length.
                        case RequestParseState.GetDataLength:
                            {
                                mRequestInfo.mDataLengthBuf[mRequestInfo.mNumDataLengthBytesReceived++] = lChar;
                                
                                if (mRequestInfo.mNumDataLengthBytesReceived == RequestInfo.DataLengthLen)
                                {
                                    // The data length is decoded, but the next state depends only
                                    // on the request type.
                                    mRequestInfo.mDataLength = ParseUInt64(mRequestInfo.mDataLengthBuf, 0);
                                
                                    switch (mRequestInfo.mType)
                                    {
                                        // File-list and error-log requests carry nothing after the
                                        // data length, so they are complete and valid as soon as
                                        // its 8 bytes arrive.
                                        case RequestType.GetFileList:
                                        case RequestType.GetErrorLog:
                                            {
                                                mRequestInfo.mIsRequestValid = true;
                                                mRequestInfo.mIsReceiveComplete = true;
                                                mRequestInfo.mParseState = RequestParseState.Done;
                                                break;
                                            }
                                        // A directory change is followed by a 2-byte name length
                                        // and the name. Downloads, uploads and removals are
                                        // followed by a 2-byte file name length and the file name.
                                        case RequestType.ChangeDirectory:
                                            mRequestInfo.mParseState = RequestParseState.GetDirectoryNameLength;
                                            break;
                                        case RequestType.GetFile:
                                        case RequestType.AddFile:
                                        case RequestType.RemoveFile:
                                            mRequestInfo.mParseState = RequestParseState.GetFileNameLength;
                                            break;
                                        default:
                                            exc.Assert(false);
                                            break;
                                    }
                                }
                                
                                break;
                            }

                        // Parse the directory name length.
                        case RequestParseState.GetDirectoryNameLength:
                            {
                                // The 2-byte length is assembled in the shared string length
                                // buffer. Once complete, it sets how many name bytes the next
                                // state collects.
                                mRequestInfo.mStringLengthBuf[mRequestInfo.mNumStringLengthBytesReceived++] = lChar;
                                
                                if (mRequestInfo.mNumStringLengthBytesReceived == RequestInfo.StringLengthLen)
                                {
                                    UInt16 lLength = ParseUInt16(mRequestInfo.mStringLengthBuf, 0);
                                    if (mRequestInfo.mType == RequestType.ChangeDirectory)
                                    {
                                        mRequestInfo.mDirectoryNameLength = lLength;
                                        mRequestInfo.mParseState = RequestParseState.GetDirectoryName;
                                    }
                                    else
                                    {
                                        exc.Assert(false);
                                    }
                                }
                                
                                break;
                            }

                        // Parse the directory name.
                        case RequestParseState.GetDirectoryName:
                            {
                                // Each byte is appended as one char, so mDirectoryName holds the
                                // raw bytes. They are passed through StringUtils.ConvertFromUTF8
                                // only once the whole name has arrived.
                                mRequestInfo.mDirectoryName += ((char)lChar);
                                mRequestInfo.mNumDirectoryNameBytesReceived++;

                                if (mRequestInfo.mNumDirectoryNameBytesReceived == mRequestInfo.mDirectoryNameLength)
                                {
                                    if (mRequestInfo.mType == RequestType.ChangeDirectory)
                                    {
                                        // The request completes whether or not the change
                                        // succeeds; ChangeDirectory's result alone decides between
                                        // ACK and NAK. A failed change records no error, so
                                        // BuildNak falls back to InvalidRequest.
                                        string lDirName = StringUtils.ConvertFromUTF8(mRequestInfo.mDirectoryName);
                                        mRequestInfo.mIsRequestValid = ChangeDirectory(lDirName);
                                        mRequestInfo.mIsReceiveComplete = true;
                                        mRequestInfo.mParseState = RequestParseState.Done;
                                    }
                                }
                                break;
                            }

                       // Parse the filename length.
                        case RequestParseState.GetFileNameLength:
                            {
                                // Same 2-byte length handling as for the directory name, reusing
                                // mStringLengthBuf. The value bounds the file name that follows.
                                mRequestInfo.mStringLengthBuf[mRequestInfo.mNumStringLengthBytesReceived++] = lChar;
                                
                                if (mRequestInfo.mNumStringLengthBytesReceived == RequestInfo.StringLengthLen)
                                {
                                    UInt16 lLength = ParseUInt16(mRequestInfo.mStringLengthBuf, 0);
                                    switch (mRequestInfo.mType)
                                    {
                                        case RequestType.GetFile:
                                        case RequestType.RemoveFile:
                                        case RequestType.AddFile:
                                            mRequestInfo.mFileNameLength = lLength;
                                            mRequestInfo.mParseState = RequestParseState.GetFileName;
                                            break;
                                        default:
                                            exc.Assert(false);
                                            break;
                                    }
                                }
                                
                                break;
                            }

                        // Parse the filename.
                        case RequestParseState.GetFileName:
                            {
                                // The file name accumulates one byte per char, like the directory
                                // name. Validation waits until mFileNameLength bytes have arrived.
                                mRequestInfo.mFileName += ((char)lChar);
                                mRequestInfo.mNumFileNameBytesReceived++;

                                if (mRequestInfo.mNumFileNameBytesReceived == mRequestInfo.mFileNameLength)
                                {
                                    switch (mRequestInfo.mType)
                                    {
                                        case RequestType.GetFile:
                                            {
                                                // A download is accepted only for a plain name that
                                                // exists in the current map directory; otherwise the
                                                // client gets FileDoesNotExist. BuildGetFileAck
                                                // opens the file later.
                                                string lFileName = StringUtils.ConvertFromUTF8(mRequestInfo.mFileName);
                                                if (IsFileNameValid(lFileName))
                                                    mRequestInfo.mIsRequestValid = true;
                                                else
                                                {
                                                    FailTransaction(ErrorType.FileDoesNotExist);
                                                    return;
                                                }
                                                
                                                mRequestInfo.mIsReceiveComplete = true;
                                                mRequestInfo.mParseState = RequestParseState.Done;
                                            }
                                            break;
                                        case RequestType.RemoveFile:
                                            {
                                                string lFileName = StringUtils.ConvertFromUTF8(mRequestInfo.mFileName);
                                                if (IsFileNameValid(lFileName))
                                                {
                                                    // Removal is refused with FileInUse when the name
                                                    // resolves to the file Map currently has loaded. The
                                                    // check runs before mIsRequestValid is set, so a
                                                    // refused request gets a NAK.
                                                    if (IsFileInUse(lFileName))
                                                    {
                                                        FailTransaction(ErrorType.FileInUse);
                                                        return;
                                                    }

                                                    mRequestInfo.mIsRequestValid = true;
                                                    // The file is deleted here, during parsing, before
                                                    // any response is built.
                                                    RemoveFile(lFileName);
                                                }
                                                else
                                                {
                                                    FailTransaction(ErrorType.FileDoesNotExist);
                                                    return;
                                                }

                                                mRequestInfo.mIsReceiveComplete = true;
                                                mRequestInfo.mParseState = RequestParseState.Done;
                                            }
                                            break;
                                        case RequestType.AddFile:
                                            // Upload names must be plain names without separators.
                                            // Only AddFile goes on to read a file size.
                                            if (!IsPlainFileName(StringUtils.ConvertFromUTF8(mRequestInfo.mFileName)))
                                            {
                                                FailTransaction(ErrorType.InvalidRequest);
                                                return;
                                            }
                                            mRequestInfo.mParseState = RequestParseState.GetFileSize;
                                            break;
                                        default:
                                            exc.Assert(false);
                                            break;
                                    }
                                }
                                break;
                            }

                        // Parse the file size.
                        case RequestParseState.GetFileSize:
                            {
                                // The 8-byte big-endian size is assembled byte by byte, like the
                                // other fixed fields.
                                mRequestInfo.mFileSizeBuf[mRequestInfo.mNumFileSizeBytesReceived++] = lChar;
                                
                                if (mRequestInfo.mNumFileSizeBytesReceived == RequestInfo.FileSizeLen)
                                {
                                    // Example: bytes 00 00 00 00 00 00 05 DC decode to 1500.
                                    mRequestInfo.mFileSize = ParseUInt64(mRequestInfo.mFileSizeBuf, 0);
                                    if (mRequestInfo.mType == RequestType.AddFile)
                                        mRequestInfo.mParseState = RequestParseState.GetFileData;
                                    else
                                    {
                                        exc.Assert(false);
                                    }
                                }

                                break;
                            }

                        // Parse the file data.
                        case RequestParseState.GetFileData:
                            {
                                // The destination is opened on the first data byte only. Its path
                                // joins the map directory with the name that
                                // FileSysUtils.MakeFilenameUnique returns for the requested name.
                                if (mRequestInfo.mNumFileByesReceived == 0)
                                {
                                    string lRequestedFileName = StringUtils.ConvertFromUTF8(mRequestInfo.mFileName);
                                    string lActualFileName = FileSysUtils.MakeFilenameUnique(FileSysUtils.GetMapDirectory(), lRequestedFileName);
                                    String lPathName = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + lActualFileName;

                                    // Failure to open the destination reports FileDoesNotExist and
                                    // stops parsing the frame.
                                    if (!mRequestInfo.mFile.Open(lPathName))
                                    {
                                        FailTransaction(ErrorType.FileDoesNotExist);
                                        return;
                                    }
                                }

                                // All remaining bytes of the frame are treated as file data.
                                // Example: with a 10-byte name the header is 8+2+8+2+10+8 = 38
                                // bytes, so a first 1024-byte frame writes 986 bytes, and a
                                // following 514-byte frame brings the total to 1500.
                                int lNumBytesAvailable = mRequestInfo.mFrameLen - lBufIdx;
                                int lNumBytesToWrite = lNumBytesAvailable;

                                mRequestInfo.mFile.Write(mRequestInfo.mFrameBuf, lBufIdx, lNumBytesToWrite);
                                mRequestInfo.mNumFileByesReceived += (UInt64)lNumBytesToWrite;
                                // Moving the index past the written bytes makes the for loop end
                                // after this state.
                                lBufIdx += lNumBytesToWrite;

                                // Reaching exactly the announced size closes the file and
                                // completes the request. Overshooting it, when a frame carries
                                // more bytes than were declared, fails with InvalidRequest.
                                if (mRequestInfo.mNumFileByesReceived == mRequestInfo.mFileSize)
                                {
                                    mRequestInfo.CloseFile();
                                    mRequestInfo.mIsRequestValid = true;
                                    mRequestInfo.mIsReceiveComplete = true;
                                    mRequestInfo.mParseState = RequestParseState.Done;
                                    break;
                                }
                                else if (mRequestInfo.mNumFileByesReceived > mRequestInfo.mFileSize)
                                {
                                    FailTransaction(ErrorType.InvalidRequest);
                                    return;
                                }

                                break;
                            }
                        default:
                            {
                                // Should not reach here - if add new states then update this method.
                                exc.Assert(false);
                                break;
                            }
                    }
                }
            }
            catch
            {
                // Exceptions from parsing, such as those from file writes, are absorbed here
                // instead of leaving ReceiveFrame.
                exc.Assert(false);
            }
        }
                
        /// <summary>
        /// Compares the 8 buffered bytes one by one against the ASCII bytes of PreambleReq; any
        /// difference rejects the request.
        /// </summary>
        private bool IsPreambleValid()
        {
            // Don't know the endianness of the machine we are running on so can't use something like SetUInt64(PreambleReq, mPreambleBuf, 0).
            byte[] lPreambleBytes = System.Text.Encoding.ASCII.GetBytes(PreambleReq);

            // Both lengths are 8, because PreambleReq has 8 ASCII characters and PreambleLen is 8,
            // so the else branch only guards against one of them changing.
            if (lPreambleBytes.Length == mRequestInfo.mPreambleBuf.Length)
            {
                for (int lIdx = 0; lIdx < lPreambleBytes.Length; lIdx++)
                {
                    if (mRequestInfo.mPreambleBuf[lIdx] != lPreambleBytes[lIdx])
                        return false;
                }
            }
            else
            {
                exc.Assert(false);
                return false;
            }

            return true;
        }
        
        // Mark the transaction as failed, flushing any remaining request data first.
        private void FailTransaction(ErrorType aError)
        {                        
            // Bytes still queued from a rejected request are drained first, so they are not parsed
            // as the start of the next request on this socket. Once receiving is complete there is
            // nothing left to drain.
            if (!mRequestInfo.mIsReceiveComplete)
                FlushRX();

            // BuildNak writes this error into the NAK frame, and setting mIsReceiveComplete ends
            // the receive loop in Execute.
            mResponseInfo.mError = aError;
            mRequestInfo.mIsReceiveComplete = true;
        }

        // Flush out receive buffer if there are cases where client sent more than expected (not an elegant strategy).
        private void FlushRX()
        {
            // Reads in chunks of up to 1024 bytes while full chunks keep arriving. A short read,
            // or a wait with no data, ends the drain.
            int lNumBytesReceived;

            do
            {
                int lReceiveTimeoutMS = 1000;

                ArrayList lSocketList = new ArrayList();
                lSocketList.Add(mSocket);

                // Waits 1 second (1,000,000 microseconds) for more data. mResponseInfo.mFrameBuf
                // serves as scratch space here: drains happen only before any response frame is
                // built, and every builder writes from offset 0.
                Socket.Select(lSocketList, null, null, lReceiveTimeoutMS * 1000);
                if (lSocketList.Count <= 0)
                    break;

                // Receive any buffered data.
                lNumBytesReceived = mSocket.Receive(mResponseInfo.mFrameBuf);

                Console.WriteLine("Flushed {0} bytes", lNumBytesReceived);
                
            } while (lNumBytesReceived >= ResponseInfo.FrameBufSize);
        }
        
        // Build the initial response frame.
        private void BuildResponseFrame()
        {
            // A valid request gets the ACK builder for its type. Any rejected or failed request
            // gets a NAK built from mResponseInfo.mError.
            if (mRequestInfo.mIsRequestValid)
            {
                switch (mRequestInfo.mType)
                {
                    case RequestType.GetFileList:
                        BuildGetFileListAck();
                        break;
                    case RequestType.ChangeDirectory:
                        BuildChangeDirectoryAck();
                        break;
                    case RequestType.GetFile:
                        BuildGetFileAck();
                        break;
                    case RequestType.AddFile:
                        BuildAddFileAck();
                        break;
                    case RequestType.RemoveFile:
                        BuildRemoveFileAck();
                        break;
                    case RequestType.GetErrorLog:
                        BuildGetErrorLogAck();
                        break;
                    default: 
                        exc.Assert(false); 
                        break;
                }
            }
            else
            {
                BuildNak();
                return;
            }
        }

        // Get the next file data frame (only designed to be called if, data length > 1024 - preamble - requestcode...).
        private void BuildFileDataFrame()
        {
            // Continuation frames carry only file bytes and no header, so the frame is refilled
            // from offset 0.
            mResponseInfo.mFrameLen = 0;
            AddResponseFileData();
        }

        private void BuildGetFileListAck()
        {
            // The file list is written as XML into a temporary file. The file is marked for
            // deletion when the response is closed or reset, and is sent as the ACK payload.
            mResponseInfo.mLocalFileName = FileSysUtils.CreateTempFile("xml");
            mResponseInfo.mIsFileTemp = true;

            // If encoding fails, nothing has been written to the frame yet, so the NAK can be
            // built straight away.
            if (!LinkFileListXmlEncoder.EncodeFileList(mResponseInfo.mLocalFileName))
            {
                FailTransaction(ErrorType.FileCreateError);
                BuildNak();
                return;
            }

            // The list header is 8+2+8 = 18 bytes, which leaves 1006 bytes in the first frame; a
            // 300-byte list goes out in one 318-byte frame.
            mResponseInfo.mFileSize = FileSysUtils.GetFileSize(mResponseInfo.mLocalFileName);

            // Build ACK header.
            mResponseInfo.mType = RequestType.GetFileList;
            
            // Every ACK header starts with the 8 preamble bytes, then the 2-byte request code and
            // the 8-byte data length, each advancing mFrameLen.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            // For the file list, the data length is exactly the XML size, since no other fields
            // follow the header.
            mResponseInfo.mDataLength = mResponseInfo.mFileSize;
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;

            // Add frame data.
            if (!mResponseInfo.mFile.OpenReadOnlyFile(mResponseInfo.mLocalFileName))
            {
                FailTransaction(ErrorType.FileDoesNotExist);
                // Zeroing mFrameLen discards the header already written, and zeroing mFileSize
                // makes the NAK frame count as complete after one send.
                mResponseInfo.mFrameLen = 0;
                mResponseInfo.mFileSize = 0;
                BuildNak();
                return;
            }
            
            AddResponseFileData();
        }

        /// <summary>
        /// A successful directory change is answered with a bare 18-byte header and a data length
        /// of 0.
        /// </summary>
        private void BuildChangeDirectoryAck()
        {
            // Build ACK header.
            mResponseInfo.mType = RequestType.ChangeDirectory;
            
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            mResponseInfo.mDataLength = 0;
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;
        }

        /// <summary>
        /// Layout: preamble, code, data length, an 8-byte file size, then the file bytes. The
        /// header before the file bytes is 26 bytes.
        /// </summary>
        private void BuildGetFileAck()
        {
            mResponseInfo.mType = RequestType.GetFile;
                        
            string lFileName = StringUtils.ConvertFromUTF8(mRequestInfo.mFileName);
            // The path is rebuilt from the current map directory and the requested name, which
            // ProcessFrame has already checked is plain and exists.
            mResponseInfo.mLocalFileName = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + lFileName;
            mResponseInfo.mFileSize = FileSysUtils.GetFileSize(mResponseInfo.mLocalFileName);

            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            // Counts the 8-byte size field plus the file, e.g. 8 + 2000 = 2008 for a 2000-byte
            // file.
            mResponseInfo.mDataLength = RequestInfo.FileSizeLen + mResponseInfo.mFileSize;
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;

            // File size.
            SetUInt64(mResponseInfo.mFileSize, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;

            // If the file cannot be opened, the header written so far is dropped and a
            // FileDoesNotExist NAK replaces it.
            if (!mResponseInfo.mFile.OpenReadOnlyFile(mResponseInfo.mLocalFileName))
            {
                FailTransaction(ErrorType.FileDoesNotExist);
                mResponseInfo.mFrameLen = 0;
                mResponseInfo.mFileSize = 0;
                BuildNak();
                return;
            }
            
            AddResponseFileData();
        }

        /// <summary>
        /// ProcessFrame has already written the upload, so the ACK is just the header with a data
        /// length of 0.
        /// </summary>
        private void BuildAddFileAck()
        {
            mResponseInfo.mType = RequestType.AddFile;

            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            mResponseInfo.mDataLength = 0;
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;
        }

        /// <summary>
        /// The deletion already happened in ProcessFrame, so the ACK is a header with a data length
        /// of 0.
        /// </summary>
        private void BuildRemoveFileAck()
        {
            mResponseInfo.mType = RequestType.RemoveFile;

            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            mResponseInfo.mDataLength = 0;
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;
        }
        
        /// <summary>
        /// Layout: header, a 2-byte zip name length, the zip name in ASCII, the 8-byte zip size,
        /// then the zip bytes.
        /// </summary>
        private void BuildGetErrorLogAck()
        {
            // Create temporary ZIP file.
            mResponseInfo.mLocalFileName = FileSysUtils.GetDiagnosticsFileName(FileSysUtils.GetTempExportDirectory());
            mResponseInfo.mIsFileTemp = true;

            // The entry name sent to the client comes from the temporary path via
            // FileSysUtils.GetFileName and is encoded as ASCII; its byte count fills the 2-byte
            // length field.
            string lEntryName = FileSysUtils.GetFileName(mResponseInfo.mLocalFileName, true);
            byte[] lBufZipFileName = System.Text.Encoding.ASCII.GetBytes(lEntryName);
            UInt16 lZipFileNameLen = (UInt16)lBufZipFileName.Length;

            // A failed zip creation is reported as FileCreateError; nothing has been written to
            // the frame yet.
            if (!CompressionUtils.CreateDiagnosticsZip(mResponseInfo.mLocalFileName))
            {
                FailTransaction(ErrorType.FileCreateError);
                BuildNak();
                return;
            }

            mResponseInfo.mFileSize = FileSysUtils.GetFileSize(mResponseInfo.mLocalFileName);

            // Build ACK header.
            mResponseInfo.mType = RequestType.GetErrorLog;
            
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleAck), mResponseInfo.mFrameBuf, PreambleAck.Length);
            mResponseInfo.mFrameLen += PreambleAck.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            // Data Length = 2 bytes for zip file name length, zip file name length, zip file size.
            mResponseInfo.mDataLength = (UInt64)(2 + lZipFileNameLen) + mResponseInfo.mFileSize;
            // Example: a 12-byte name and a 5000-byte zip give a data length of 2 + 12 + 5000 =
            // 5014.
            SetUInt64(mResponseInfo.mDataLength, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 8;

            // Zip Filename Length
            SetUInt16(lZipFileNameLen, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            // Zip Filename
            Array.Copy(lBufZipFileName, 0, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen, lZipFileNameLen);
            mResponseInfo.mFrameLen += lZipFileNameLen;

            // Resp File Size
            SetUInt64(mResponseInfo.mFileSize, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            // With a 12-byte name, the header so far is 8+2+8+2+12+8 = 40 bytes, which leaves 984
            // bytes in the first frame for the start of the zip.
            mResponseInfo.mFrameLen += 8;

            // Add frame data.
            if (!mResponseInfo.mFile.OpenReadOnlyFile(mResponseInfo.mLocalFileName))
            {
                FailTransaction(ErrorType.FileDoesNotExist);
                mResponseInfo.mFrameLen = 0;
                mResponseInfo.mFileSize = 0;
                BuildNak();
                return;
            }
            
            AddResponseFileData();
        }

        /// <summary>
        /// NAK layout: the 8-byte NAK preamble, the 2-byte request type code and a 2-byte error
        /// code, 12 bytes in all with no file data. mFrameLen must be 0 on entry, so callers that
        /// had started an ACK header zero it first.
        /// </summary>
        private void BuildNak()
        {
            // Reaching this point with no recorded error, as after a rejected directory change,
            // sends InvalidRequest.
            if (mResponseInfo.mError == ErrorType.Undefined)
            {
                exc.Assert(false);
                mResponseInfo.mError = ErrorType.InvalidRequest;
            }

            // Echoes the parsed request type, which is Undefined (code 0) if parsing failed before
            // the request code was read.
            mResponseInfo.mType = mRequestInfo.mType;

            // Copy the NAK preamble to the txd buffer.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(PreambleNak), mResponseInfo.mFrameBuf, PreambleNak.Length);
            mResponseInfo.mFrameLen += PreambleNak.Length;

            SetUInt16(RequestTypeToCode(mResponseInfo.mType), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;

            // Example: FileInUse is sent as 1003, big-endian.
            SetUInt16(ErrorTypeToCode(mResponseInfo.mError), mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen);
            mResponseInfo.mFrameLen += 2;
        }
                
        // Add data from a file to a frame (accounting for byte position in file and offset into frame, etc.).
        private void AddResponseFileData()
        {
            // Number of file bytes that still have to be sent.
            ulong lFileBytesLeft = mResponseInfo.mFileSize - mResponseInfo.mNumFileByesSent;

            // Calculate max number of bytes we could write to the frame (note bytes currently in frame from "ACK header" have been accounted for already).
            UInt32 lMaxFileBytesInFrame = (UInt32)(ResponseInfo.FrameBufSize - mResponseInfo.mFrameLen);
            // Fills the space left after any header, capped by the bytes still unsent. Example:
            // after a 26-byte header 998 bytes fit, so 998 of 2000 unsent bytes are taken; the
            // next frame takes min(1024, 1002) = 1002.
            if (lFileBytesLeft < lMaxFileBytesInFrame)
                lMaxFileBytesInFrame = (UInt32)lFileBytesLeft;

            byte[] lBufFrame = null;
            // Reads from offset mNumFileByesSent, which SendFrame advances only after each frame
            // is fully sent, so consecutive frames carry consecutive parts of the file.
            UInt32 lNumFileBytesRead = mResponseInfo.mFile.Read((long)mResponseInfo.mNumFileByesSent, ref lBufFrame, lMaxFileBytesInFrame);
            // Copies the bytes returned through lBufFrame in after any header. The count actually
            // read, not the requested maximum, drives both counters.
            Array.Copy(lBufFrame, 0, mResponseInfo.mFrameBuf, mResponseInfo.mFrameLen, lNumFileBytesRead);
            mResponseInfo.mNumFileBytesInFrame = lNumFileBytesRead;
            mResponseInfo.mFrameLen += (int)lNumFileBytesRead;
        }
                
        /// <summary>
        /// Returns true only when the target directory exists and has been stored in
        /// Map.Configuration.AndroidMapDirectory. On non-Android builds every change fails.
        /// </summary>
        private bool ChangeDirectory(string aSubDirectoryName)
        {
            bool lRetVal = false;
            
            if (Map.IsBuildAndroid())
            {
                string lAndroidPath = "";
                // ".." moves up one level by cutting the current map directory at its last slash,
                // e.g. /a/b/maps becomes /a/b. From the internal or external storage roots it goes
                // to FileSysUtils.StoragePath instead.
                if (aSubDirectoryName == "..")
                {
                    string lCurMapDir = FileSysUtils.GetMapDirectory();
                    if ((lCurMapDir == FileSysUtils.InternalStoragePath) || (lCurMapDir == FileSysUtils.ExternalStoragePath))
                        lAndroidPath = FileSysUtils.StoragePath;
                    else
                    {
                        int lLastIdxOfSlash = lCurMapDir.LastIndexOf("/");
                        if (lLastIdxOfSlash != -1)
                            lAndroidPath = lCurMapDir.Substring(0, lLastIdxOfSlash);
                    }
                }
                else if (aSubDirectoryName == FileSysUtils.FriendlyInternalStorageDirectory)
                    lAndroidPath = FileSysUtils.InternalStoragePath;
                else if (aSubDirectoryName == FileSysUtils.FriendlyExternalStorageDirectory)
                    lAndroidPath = FileSysUtils.ExternalStoragePath;
                else if (IsPlainFileName(aSubDirectoryName))
                    lAndroidPath = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aSubDirectoryName;

                // The friendly names select the storage roots, and any other plain name selects a
                // subdirectory of the current map directory. The path is applied only if
                // FileSysUtils.DirectoryExists confirms it.
                if (FileSysUtils.DirectoryExists(lAndroidPath))
                {
                    Map.Configuration.AndroidMapDirectory = lAndroidPath;
                    lRetVal = true;
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// A download or removal target must be a plain name and must exist as a file in the
        /// current map directory.
        /// </summary>
        private bool IsFileNameValid(string aFileName)
        {
            // Note: the assumption here is that requests are for files in current map dir and don't contain a path.
            if (!IsPlainFileName(aFileName))
                return false;

            return FileSysUtils.FileExists(FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aFileName);
        }

        // A file name in the current map dir: no directory parts and no relative directory references.
        private static bool IsPlainFileName(string aFileName)
        {
            // Rejects empty names and the . and .. references, then any name containing a forward
            // slash, backslash, NUL or platform separator. The name therefore acts as a single
            // path component when appended to the map directory.
            if (String.IsNullOrEmpty(aFileName) || aFileName == "." || aFileName == "..")
                return false;

            return aFileName.IndexOfAny(new char[] { '/', '\\', '\0', Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) < 0;
        }

        /// <summary>
        /// Compares the full path case-insensitively with Map.Instance.GetCurrentFilename(); a
        /// match means the file is the map currently in use.
        /// </summary>
        private bool IsFileInUse(string aFileName)
        {
            // Note: the assumption here is that requests are for files in current map dir and don't contain a path.
            string lPathToDelete = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aFileName;
            string lCurrentFile = Map.Instance.GetCurrentFilename();
            if (String.Compare(lPathToDelete, lCurrentFile, true) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Deletes the named file from the current map directory.
        /// </summary>
        private void RemoveFile(string aFileName)
        {
            // Note: the assumption here is that requests are for files in current map dir and don't contain a path.
            String lFilePath = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aFileName;
            FileSysUtils.DeleteFile(lFilePath);
        }
        
        // Convert request type to a network code.
        private static UInt16 RequestTypeToCode(RequestType aType)
        {
            // Wire codes 0 to 6 in enum order; the inverse of RequestCodeToType.
            switch (aType)
            {
                case RequestType.Undefined: return 0;
                case RequestType.GetFileList: return 1;
                case RequestType.ChangeDirectory: return 2;
                case RequestType.GetFile: return 3;
                case RequestType.AddFile: return 4;
                case RequestType.RemoveFile: return 5;
                case RequestType.GetErrorLog: return 6;
                default: 
                    exc.Assert(false); 
                    return 0;
            }
        }

        // Convert code to a request type.
        private static RequestType RequestCodeToType(UInt16 aCode)
        {
            // Unknown codes yield Undefined, which ProcessFrame turns into an InvalidRequest NAK.
            switch (aCode)
            {
                case 0: return RequestType.Undefined;
                case 1: return RequestType.GetFileList;
                case 2: return RequestType.ChangeDirectory;
                case 3: return RequestType.GetFile;
                case 4: return RequestType.AddFile;
                case 5: return RequestType.RemoveFile;
                case 6: return RequestType.GetErrorLog;
                default: 
                    exc.Assert(false); 
                    return RequestType.Undefined;
            }
        }
        
        // Convert error type to a network code.
        private static UInt16 ErrorTypeToCode(ErrorType aType)
        {
            // Undefined has no wire code; BuildNak substitutes InvalidRequest before calling this.
            switch (aType)
            {
                case ErrorType.Timeout: return 1001;
                case ErrorType.FileDoesNotExist: return 1002;
                case ErrorType.FileInUse: return 1003;
                case ErrorType.UnknownRequest: return 1004;
                case ErrorType.InvalidRequest: return 1005;
                case ErrorType.FileCreateError: return 1006;
                default: 
                    exc.Assert(false); 
                    return 0;
            }
        }

        // Set a uint16 at a buffer offset.
        private static void SetUInt16(UInt16 aVal, byte[] aBuf, int aOffset)
        {
            exc.Assert(aOffset + 2 <= aBuf.Length);
            
            // Big-endian, with the high byte first. Example: 1005 (0x03ED) is written as 0x03,
            // 0xED.
            aBuf[aOffset] = (byte)((aVal >> 8) & 0xFF);
            aBuf[aOffset + 1] = (byte)(aVal & 0xFF);
        }

        // Parse a uint16 at a buffer offset.
        private static UInt16 ParseUInt16(byte[] aBuf, int aOffset)
        {
            exc.Assert(aOffset + 2 <= aBuf.Length);

            // Inverse of SetUInt16: 0x03, 0xED reads back as 1005.
            return (UInt16)(aBuf[aOffset] << 8 | aBuf[aOffset + 1]);
        }

        // Set a uint64 at a buffer offset.
        private static void SetUInt64(UInt64 aVal, byte[] aBuf, int aOffset)
        {
            exc.Assert(aOffset + 8 <= aBuf.Length);

            for (int lBufIdx = 0; lBufIdx < 8; lBufIdx++)
            {
                // Writes the lowest byte into the last of the 8 slots and shifts right, so the
                // result is big-endian. Example: 2008 (0x07D8) becomes six zero bytes followed by
                // 0x07, 0xD8.
                aBuf[aOffset + 7 - lBufIdx] = (byte)(aVal & 0xFF);
                aVal = aVal >> 8;
            }
        }

        // Parse a uint64 at a buffer offset.
        private static UInt64 ParseUInt64(byte[] aBuf, int aOffset)
        {
            exc.Assert(aOffset + 8 <= aBuf.Length);

            UInt64 lVal = 0;

            for (int lBufIdx = 0; lBufIdx < 8; lBufIdx++)
            {
                // Shifts the value left one byte before OR-ing in the next byte, so the first byte
                // ends up most significant; 00 00 00 00 00 00 04 00 gives 1024.
                lVal = lVal << 8;
                lVal = lVal | (UInt64)aBuf[aOffset + lBufIdx];
            }
            
            return lVal;
        }
    }
}
