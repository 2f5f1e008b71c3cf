// Stand-in for the native MPlatform transcoding engine behind MTranscodeItem, MTranscoder and
// MTranscodeService: a job is the input file, the output file, the output format and its
// parameters; running it writes the output file as a copy of the input (no codecs here).
using System;
using System.IO;
using System.Xml;

namespace Nokia.MPlatform.TranscodeEngine
{
    public class TranscodeJob
    {
        public string InFile;
        public string OutFile;
        public uint Format;
        public string ProductCode;
        public uint Width, Height, VideoBitrate, AudioBitrate, AudioStreams;
        public double Framerate;

        /// <summary>1 video, 2 audio, 3 image (EMTranscodeOutType), from the output format.</summary>
        public uint OutType
        {
            get
            {
                if (Format >= 1 && Format <= 10) return 1;
                if ((Format >= 11 && Format <= 14) || Format >= 22) return 2;
                if (Format >= 15 && Format <= 21) return 3;
                return 0;
            }
        }

        public bool IsAVC { get { return Format == 3 || Format == 4 || Format == 5 || Format == 10; } }

        public string SaveXML()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("TranscodeItem");
            doc.AppendChild(e);
            Set(e, "InFile", InFile); Set(e, "OutFile", OutFile); Set(e, "Format", Format.ToString());
            Set(e, "ProductCode", ProductCode); Set(e, "Width", Width.ToString()); Set(e, "Height", Height.ToString());
            Set(e, "VideoBitrate", VideoBitrate.ToString()); Set(e, "AudioBitrate", AudioBitrate.ToString());
            Set(e, "AudioStreams", AudioStreams.ToString()); Set(e, "Framerate", Framerate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return doc.OuterXml;
        }

        public static TranscodeJob LoadXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement e = doc.DocumentElement;
            TranscodeJob j = new TranscodeJob();
            j.InFile = Get(e, "InFile"); j.OutFile = Get(e, "OutFile"); j.Format = uint.Parse(Get(e, "Format") ?? "0");
            j.ProductCode = Get(e, "ProductCode"); j.Width = uint.Parse(Get(e, "Width") ?? "0"); j.Height = uint.Parse(Get(e, "Height") ?? "0");
            j.VideoBitrate = uint.Parse(Get(e, "VideoBitrate") ?? "0"); j.AudioBitrate = uint.Parse(Get(e, "AudioBitrate") ?? "0");
            j.AudioStreams = uint.Parse(Get(e, "AudioStreams") ?? "0");
            j.Framerate = double.Parse(Get(e, "Framerate") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            return j;
        }

        private static void Set(XmlElement e, string name, string value)
        {
            if (value != null) e.SetAttribute(name, value);
        }

        private static string Get(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }

        /// <summary>
        /// Writes OutFile from InFile in chunks, reporting (done, total) bytes. Returns false when
        /// cancelled (the partial output is removed).
        /// </summary>
        public bool Run(Func<bool> cancelled, Action<long, long> progress)
        {
            string dir = Path.GetDirectoryName(OutFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (FileStream src = File.OpenRead(InFile))
            using (FileStream dst = File.Create(OutFile))
            {
                byte[] buffer = new byte[65536];
                long total = src.Length, done = 0;
                int n;
                while ((n = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancelled != null && cancelled())
                    {
                        dst.Close();
                        File.Delete(OutFile);
                        return false;
                    }
                    dst.Write(buffer, 0, n);
                    done += n;
                    if (progress != null)
                        progress(done, total);
                }
            }
            return true;
        }
    }
}
