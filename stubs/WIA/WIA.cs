/*
 * Stand-in for the Windows Image Acquisition library (a device API that this machine lacks), with
 * only the types and members that Scanner_services and ScannerControl.ListScanners call. It has
 * one scanner when the environment variable TELDEZA_SCANNER_DIR names a folder: that folder's
 * files, in name order, are the pages in its feeder, one page a scan. A scan returns the page
 * converted to the format asked for.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WIA
{
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0,
        ScannerDeviceType = 1,
        CameraDeviceType = 2,
        VideoDeviceType = 3
    }

    public class DeviceManager
    {
        public DeviceInfos DeviceInfos { get; private set; }

        public DeviceManager()
        {
            DeviceInfos = new DeviceInfos();
            string feeder = Environment.GetEnvironmentVariable("TELDEZA_SCANNER_DIR");
            if (!string.IsNullOrEmpty(feeder) && Directory.Exists(feeder))
            {
                DeviceInfos.Add(new DeviceInfo("teldeZa stand-in scanner", feeder));
            }
        }
    }

    /// <summary>
    /// The devices found, numbered from 1 as in WIA.
    /// </summary>
    public class DeviceInfos
    {
        private readonly List<DeviceInfo> devices = new List<DeviceInfo>();

        public int Count { get { return devices.Count; } }

        public DeviceInfo this[int index] { get { return devices[index - 1]; } }

        internal void Add(DeviceInfo device) { devices.Add(device); }
    }

    public class DeviceInfo
    {
        private readonly string feederFolder;
        private int pagesTaken;

        internal DeviceInfo(string name, string feederFolder)
        {
            this.feederFolder = feederFolder;
            Properties = new Properties();
            Properties.Add("Name", name);
        }

        public WiaDeviceType Type { get { return WiaDeviceType.ScannerDeviceType; } }

        public Properties Properties { get; private set; }

        public Device Connect()
        {
            return new Device(new Item(this));
        }

        /// <summary>
        /// The next page in the feeder; an empty feeder fails the scan.
        /// </summary>
        internal string TakePage()
        {
            string[] pages = Directory.GetFiles(feederFolder);
            Array.Sort(pages, StringComparer.Ordinal);
            if (pagesTaken >= pages.Length)
            {
                throw new InvalidOperationException("There is no page in the scanner's feeder.");
            }
            return pages[pagesTaken++];
        }
    }

    public class Properties
    {
        private readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

        public Property this[string name] { get { return properties[name]; } }

        internal void Add(string name, object value) { properties[name] = new Property(value); }
    }

    public class Property
    {
        private readonly object value;

        internal Property(object value) { this.value = value; }

        public object get_Value() { return value; }
    }

    public class Device
    {
        internal Device(Item scanItem) { Items = new Items(scanItem); }

        public Items Items { get; private set; }
    }

    /// <summary>
    /// The device's items, numbered from 1; the stand-in scanner has one, its feeder.
    /// </summary>
    public class Items
    {
        private readonly Item[] items;

        internal Items(params Item[] items) { this.items = items; }

        public Item this[int index] { get { return items[index - 1]; } }
    }

    public class Item
    {
        private static readonly Dictionary<Guid, ImageFormat> formats = new Dictionary<Guid, ImageFormat>
        {
            { new Guid("{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}"), ImageFormat.Bmp },
            { new Guid("{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}"), ImageFormat.Jpeg },
            { new Guid("{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}"), ImageFormat.Png }
        };

        private readonly DeviceInfo scanner;

        internal Item(DeviceInfo scanner) { this.scanner = scanner; }

        /// <summary>
        /// Scans one page in the format whose WIA format id is given.
        /// </summary>
        public object Transfer(string formatId)
        {
            ImageFormat format = formats[new Guid(formatId)];
            using (MemoryStream output = new MemoryStream())
            {
                using (Image page = Image.FromStream(new MemoryStream(File.ReadAllBytes(scanner.TakePage()))))
                {
                    page.Save(output, format);
                }
                return new ImageFile(output.ToArray());
            }
        }
    }

    public class ImageFile
    {
        private readonly byte[] data;

        internal ImageFile(byte[] data) { this.data = data; }

        public void SaveFile(string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }
    }
}
