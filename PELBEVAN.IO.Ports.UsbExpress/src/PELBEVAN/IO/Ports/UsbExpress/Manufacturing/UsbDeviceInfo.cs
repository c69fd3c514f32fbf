/*
 * Supplies ready-made USB configuration values as static readonly fields built with object
 * initializers. The CP2103, CP2104 and Default entries share Vid 0x10C4, Pid 0xEA60, an
 * eight-digit placeholder serial, a MaxPower of 50 and an unlocked state, and differ only in
 * description. Default matches CP2104 field for field. Template holds a separate locked product
 * configuration, and Create is the only member that reads it, stamping a caller-supplied serial
 * number onto it.
 */
namespace PELBEVAN.IO.Ports.UsbExpress.Manufacturing
{
    /// <summary>
    /// USBコンフィグレーションテンプレート
    /// ユーザは，<see cref="UsbDeviceInfo"/> 構造体型の静的に定義する．
    /// </summary>
    public static class UsbDeviceInfoTemplate
    {
        /// <summary>
        /// Silicon Labs CP2103のデフォルトコンフィグレーション
        /// </summary>
        public static readonly UsbDeviceInfo CP2103 = new UsbDeviceInfo
        {
            Vid = 0x10C4,
            Pid = 0xEA60,
            SerialNumber = "00000000",
            ProductDescription = "CP2103 USB to UART Bridge Controller",
            SelfPower = false,
            MaxPower = 50,
            ReleaseVersion = 0x0100,
            IsLocked = false
        };

        /// <summary>
        /// Silicon Labs CP2104のデフォルトコンフィグレーション
        /// </summary>
        public static readonly UsbDeviceInfo CP2104 = new UsbDeviceInfo
        {
            Vid = 0x10C4,
            Pid = 0xEA60,
            SerialNumber = "00000000",
            ProductDescription = "CP2104 USB to UART Bridge Controller",
            SelfPower = false,
            MaxPower = 50,
            ReleaseVersion = 0x0100,
            IsLocked = false
        };
    }

    /// <summary>
    /// USBコンフィグレーションジェネレータ
    /// ユーザは，ロッキングされているコンフィグレーションファイルを取得できる．
    /// </summary>
    public static class UsbDeviceInfoGenerator
    {
        /// <summary>
        /// 指定のシリアル番号でコンフィグレーションを作成
        /// </summary>
        /// <param name="serialNumber"><see cref="UsbDeviceInfo.SerialNumber"/></param>
        /// <returns>ロッキングされているコンフィグレーション</returns>
        public static UsbDeviceInfo Create(string serialNumber)
        {
            // Starts from the TD-01 Template, so the result keeps its Vid 0x0644, Pid 0xE003,
            // MaxPower 100 and IsLocked true.
            UsbDeviceInfo template = UsbDeviceInfoGenerator.Template;
            // The serial number is stored as given, with no null, length or format check here, and
            // it replaces the seven-character placeholder.
            template.SerialNumber = serialNumber;
            return template;
        }

        /// <summary>
        /// Silicon Labs CP2104 のデフォルトコンフィグレーション
        /// </summary>
        public static readonly UsbDeviceInfo Default = new UsbDeviceInfo
        {
            Vid = 0x10C4,
            Pid = 0xEA60,
            SerialNumber = "00000000",
            ProductDescription = "CP2104 USB to UART Bridge Controller",
            SelfPower = false,
            MaxPower = 50,
            ReleaseVersion = 0x0100,
            IsLocked = false
        };

        /// <summary>
        /// PELBEVAN TD-01 のテンプレート
        /// </summary>
        public static readonly UsbDeviceInfo Template = new UsbDeviceInfo
        {
            Vid = 0x0644,
            Pid = 0xE003,
            SerialNumber = "0000000",
            ProductDescription = "PELBEVAN TD-01 Portable Indicator",
            SelfPower = false,
            MaxPower = 100,
            ReleaseVersion = 0x0100,
            IsLocked = true
        };
    }
}
