/*
 * Holds the parameters of one request, signs them and writes them onto an HttpWebRequest.
 * InitializeParamList must come first: it copies the caller's entries, adds a timestamp, and then
 * adds a signature computed over everything present at that moment. One encoder is then used.
 * GetParameter builds a query string and EncodingURL writes a form body. EncodingMultiParamRequest
 * also needs AddFile to have been called, and it raises ProgressEvent as bytes are written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Collections;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Net.Security;
using System.Globalization;



namespace Nokia.PCFramework.OviShareNet
{
    internal class RESTParameter : Dictionary<string, string>
    {
        private const int BUFFER_SIZE = 1024;


        // Secret string
        private string m_strSecret = null;

        // File information
        private string m_FileName = null;
        private string m_FileContentType = null;
        /// <summary>
        /// Read from its current position to the end but never disposed here; the caller keeps
        /// ownership.
        /// </summary>
        private Stream m_FileStream = null;

        // Event
        public event OnProgressEventDelegate ProgressEvent = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strSecret">Secret String</param>
        public RESTParameter(string strSecret)
        {
            m_strSecret = strSecret;
            m_FileName = null;
            m_FileContentType = null;
            m_FileStream = null;
        }

        /// <summary>
        /// Add file stream
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="fileContentType">content type of the file stream</param>
        /// <param name="fileStream">file stream</param>
        public void AddFile(string fileName, string fileContentType, Stream fileStream)
        {
            m_FileName = fileName;
            m_FileContentType = fileContentType;
            m_FileStream = fileStream;
        }

        
        public void InitializeParamList(Hashtable hParamList)
        {
            foreach (DictionaryEntry entry in hParamList)
            {
                // Dictionary.Add throws on a duplicate key, so a caller entry named timestamp or
                // signature makes the next additions fail; a null value throws at ToString.
                Add(entry.Key.ToString(), entry.Value.ToString());
            }

            // Seconds since 1970 from the UTC clock, added before signing so the signature covers
            // it.
            Add("timestamp", Utility.ToTimestamp(DateTime.UtcNow).ToString());
            // Computed while signature is not yet a key, so it signs every other entry but not
            // itself.
            Add("signature", CreateSignature());
        }     

        /// <summary>
        /// parameters to post
        /// </summary>
        /// <returns>string of all the parameters post</returns>
        public string GetParameter()
        {
            StringBuilder buffer = new StringBuilder(BUFFER_SIZE/2);

            foreach (KeyValuePair<string, string> kvp in this)
            {
                // Separator only between pairs; an empty dictionary yields an empty string.
                if (buffer.Length != 0)
                {
                    buffer.Append("&");
                }

                buffer.Append(kvp.Key);
                buffer.Append("=");
                // Only values are URL-encoded; keys are appended as they are.
                buffer.Append(HttpUtility.UrlEncode(kvp.Value));
            }

            return buffer.ToString();
        }

        public void EncodingURL(HttpWebRequest request)
        {
            string strPostData = GetParameter();
            byte[] postdata =
                Encoding.UTF8.GetBytes(strPostData.ToString());

            request.ContentType = OviShareConstants.REQUEST_CONTENT_TYPE;
            // ContentLength is the UTF-8 byte count, not the character count, and must be set
            // before the request stream is opened.
            request.ContentLength = postdata.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(postdata, 0, postdata.Length);
            }
        }


        /// <summary>
        /// Encodeing multi param request
        /// </summary>
        /// <param name="request"></param>
        public void EncodingMultiParamRequest(HttpWebRequest request)
        {
            int iSize = 0;
            ProgressEventArgs progressArgs = new ProgressEventArgs(0.0f);

            // create the boundary
            string boundary = new Guid().ToString("D");

            StringBuilder dataBuffer = new StringBuilder(BUFFER_SIZE);

            // write the multipart header for each key
            foreach (KeyValuePair<string, string> kvp in this)
            {
                dataBuffer.Append("--");
                dataBuffer.Append(boundary);
                dataBuffer.Append("\r\n");

                dataBuffer.Append("Content-Disposition: form-data; name=\"");
                dataBuffer.Append(kvp.Key);
                dataBuffer.Append("\"");
                dataBuffer.Append("\r\n");
                dataBuffer.Append("\r\n");
                dataBuffer.Append(kvp.Value);
                dataBuffer.Append("\r\n");
            }

                   
            // The file part follows all parameter parts; its bytes are streamed separately between
            // this header and the closing boundary.
            dataBuffer.Append("--");
            dataBuffer.Append(boundary);
            dataBuffer.Append("\r\n");
            dataBuffer.Append("Content-Disposition: form-data; filename=");
            dataBuffer.Append("\"");
            dataBuffer.Append(m_FileName);
            dataBuffer.Append("\"");
            dataBuffer.Append("\r\n");
            dataBuffer.Append("Content-Type: ");
            dataBuffer.Append(m_FileContentType);
            dataBuffer.Append("\r\n\r\n");

            string strHeader = dataBuffer.ToString();
            // Closing delimiter: the boundary with two trailing dashes ends the multipart body.
            string strTrailerString = "\r\n--" + boundary + "--\r\n";
            
            byte[] headerData = Encoding.UTF8.GetBytes(strHeader);
            byte[] trailerData = Encoding.UTF8.GetBytes(strTrailerString);

            // Total body size, used as the denominator of the progress share; Stream.Length needs
            // a seekable stream and counts the whole stream, so the stream should sit at its
            // start.
            iSize += headerData.Length + (int)m_FileStream.Length + trailerData.Length;

            // set the content type
            request.ContentType = OviShareConstants.MULTI_PARAM_CONTENT_TYPE + boundary;

             // set the content length and write out the file stream
            request.ContentLength = headerData.Length + (int)m_FileStream.Length + trailerData.Length;

            using (Stream RequestStream = request.GetRequestStream())
            {
                RequestStream.Write(headerData, 0, headerData.Length);
                // Upload progress is scaled to 95 in total. For example, a 200-byte header, a
                // 10240-byte file and a 60-byte trailer give iSize 10500. The header then adds
                // about 1.81, each of the ten 1024-byte reads about 9.27, and the trailer about
                // 0.54, reaching 95.
                progressArgs.ProgressPercentage += (float)95 * headerData.Length / iSize;
                ProgressEvent(this, progressArgs);

                // loop to read and write to the request stream
                byte[] buffer = new Byte[BUFFER_SIZE];
                int bytesRead = 0;
                while ((bytesRead = m_FileStream.Read(buffer, 0, BUFFER_SIZE)) != 0)
                {
                    // Each read adds the share of a full 1024-byte buffer, whatever bytesRead is.
                    progressArgs.ProgressPercentage += (float)((BUFFER_SIZE * 95) / (float)iSize);
                    ProgressEvent(this, progressArgs);
                    RequestStream.Write(buffer, 0, bytesRead);

                }
                RequestStream.Write(trailerData, 0, trailerData.Length);
                progressArgs.ProgressPercentage += (float)(95 * trailerData.Length) / iSize;
                ProgressEvent(this, progressArgs);
            }
        }

        /// <summary>
        /// Create signature string
        /// </summary>
        /// <returns>signature</returns>
        public string CreateSignature()
        {
            // sort the params alphabetically by key
            List<string> sortedKeys = new List<string>(this.Keys);
            // Keys are sorted before concatenation so the signature does not depend on insertion
            // order.
            sortedKeys.Sort();

            // concatenate the parameter keys and values
            StringBuilder buffer = new StringBuilder();

            foreach (string key in sortedKeys)
            {
                // Pairs are joined without separators, so apikey=k and token=t give
                // "apikey=ktoken=t" before the secret is appended.
                buffer.AppendFormat(CultureInfo.InvariantCulture,
                                    "{0}={1}", key, this[key]);
            }
            buffer.Append(m_strSecret);

            MD5 md5 = MD5.Create();
            // The MD5 digest of the UTF-8 text is written as 32 lowercase hex characters, two per
            // byte.
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(buffer.ToString()));

            buffer = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                buffer.AppendFormat(CultureInfo.InvariantCulture,
                                    "{0:x2}", hash[i]);
            }

            return buffer.ToString();
        }
    }
}
