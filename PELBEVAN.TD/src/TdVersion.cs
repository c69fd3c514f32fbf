/*
 * Represents a three-part device version (major, minor, revision) with each part held in one byte,
 * and parses it from dotted text or from a detail string in which 'r' separates the revision.
 * Equality, ordering and the comparison operators all go through GetHashCode, which packs the
 * three bytes into one integer, so comparing the integers compares the versions part by part.
 * TdVersionBase holds the values and the comparison logic, and TdVersion adds parsing and
 * zero-padded display strings.
 */
using System;

namespace PELBEVAN.TD
{
    #region TdVersionBase

    /// <summary>
    /// TD-500/1000のバージョン情報の基本クラス
    /// </summary>
    public abstract class TdVersionBase : IComparable<TdVersionBase>
    {

        #region コンストラクタ

        public TdVersionBase(Version version)
        {
            // System.Version reports an unset component as -1, so negative parts become 0; the
            // checked cast throws OverflowException for any part above 255, for example Build 300.
            this.Major = (0 <= version.Major) ? checked((byte)version.Major) : (byte)0;
            this.Minor = (0 <= version.Minor) ? checked((byte)version.Minor) : (byte)0;
            this.Revision = (0 <= version.Build) ? checked((byte)version.Build) : (byte)0;
        }

        public TdVersionBase(int major, int minor, int revision)
        {
            // Unlike the Version constructor, this one does not clamp negatives: the checked casts
            // throw OverflowException for any value outside 0 to 255, including -1.
            this.Major = checked((byte)major);
            this.Minor = checked((byte)minor);
            this.Revision = checked((byte)revision);
        }

        public TdVersionBase(int major, int minor) : this(major, minor, 0) { }

        public TdVersionBase(int major) : this(major, 0, 0) { }

        public TdVersionBase() : this(0, 0, 0) { }

        #endregion

        #region バージョン情報

        /// <summary>
        /// メジャーバージョン
        /// </summary>
        public byte Major { get; private set; }

        /// <summary>
        /// マイナーバージョン
        /// </summary>
        public byte Minor { get; private set; }

        /// <summary>
        /// リビジョン
        /// </summary>
        public byte Revision { get; private set; }

        #endregion

        #region ToString()

        public override string ToString()
        {
            // Plain dotted form without padding, for example 1.2.3; TdVersion adds the padded
            // forms SimpleString (1.02) and DetailString (1.02r03).
            return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Revision);
        }

        #endregion

        #region GetHashCode()

        public override int GetHashCode()
        {
            // Each part occupies its own byte, so the packed value is unique per version and
            // orders by major, then minor, then revision; for example 1.2.3 gives 65536 + 512 + 3
            // = 66051, which sorts below 1.3.0 at 66304.
            return this.Major << 16 | this.Minor << 8 | this.Revision;
        }

        #endregion

        #region System.Versionにキャスト

        public static implicit operator Version(TdVersionBase val)
        {
            return new Version(val.Major, val.Minor, val.Revision);
        }

        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // Equality reduces to comparing packed values, which for another version means that
            // all three parts match.
            return this.GetHashCode() == obj.GetHashCode();
        }

        public bool Equals(TdVersionBase obj)
        {
            if ((object)obj == null) return false;

            return this.GetHashCode() == obj.GetHashCode();
        }

        #endregion

        #region CompareTo

        public int CompareTo(TdVersionBase other)
        {
            if ((object)this == (object)other) return 0;

            int t = this.GetHashCode();
            int o = other.GetHashCode();
            return t.CompareTo(o);
        }

        #endregion

        #region 比較演算子

        public static bool operator ==(TdVersionBase a, TdVersionBase b)
        {
            // Returns true when both operands are the same instance or both are null, so null ==
            // null is true; a single null gives false on the next line.
            if ((object)a == (object)b) return true;
            if ((object)a == null || (object)b == null) return false;

            return a.GetHashCode() == b.GetHashCode();
        }

        public static bool operator !=(TdVersionBase a, TdVersionBase b)
        {
            return !(a == b);
        }

        public static bool operator <(TdVersionBase a, TdVersionBase b)
        {
            // Both < and <= throw ArgumentNullException when either operand is null, and > and >=
            // inherit that check because they swap their operands and call these.
            if ((object)a == null || (object)b == null) throw new ArgumentNullException();

            return a.GetHashCode() < b.GetHashCode();
        }

        public static bool operator >(TdVersionBase a, TdVersionBase b)
        {
            return b < a;
        }

        public static bool operator <=(TdVersionBase a, TdVersionBase b)
        {
            if ((object)a == null || (object)b == null) throw new ArgumentNullException();

            return a.GetHashCode() <= b.GetHashCode();
        }

        public static bool operator >=(TdVersionBase a, TdVersionBase b)
        {
            return b <= a;
        }
        #endregion
    }

    #endregion


    #region TdVersion

    /// <summary>
    /// TD-500/1000のバージョン情報
    /// 
    /// メジャーバージョン＞マイナーバージョン＞リビジョン
    /// </summary>
    public class TdVersion : TdVersionBase
    {
        /// <summary>
        /// デフォルトバージョン情報
        /// </summary>
        public static TdVersion Default = new TdVersion();


        #region コンストラクタ

        public TdVersion(Version version) : base(version) { }

        public TdVersion(int major, int minor, int revision) : base(major, minor, revision) { }

        public TdVersion(int major, int minor) : base(major, minor) { }

        public TdVersion() { }

        #endregion

        #region 文字列からのインスタンス生成

        /// <summary>
        /// バージョン文字列からのインスタンス生成
        /// </summary>
        /// <param name="versionString">バージョン文字列</param>
        /// <returns>インスタンス</returns>
        public static TdVersion Parse(string versionString)
        {
            //バージョン情報を解析
            var ver = Version.Parse(versionString);
            //バージョン情報を生成して適用
            if (ver.Major < 0) return new TdVersion(0, 0);
            if (ver.Minor < 0) return new TdVersion(ver.Major, 0);
            // Version.Build is -1 when the text has only two parts, as in "1.2", so the two-part
            // constructor leaves Revision at 0 instead of failing the checked byte cast.
            if (ver.Build < 0) return new TdVersion(ver.Major, ver.Minor);
            return new TdVersion(ver.Major, ver.Minor, ver.Build);
        }

        /// <summary>
        /// バージョン文字列からのインスタンス生成
        /// </summary>
        /// <param name="firmwareVersionString">詳細バージョン文字列</param>
        /// <returns>インスタンス</returns>
        public static TdVersion ParseByDetailVersion(string firmwareVersionString)
        {
            // Blank input is rejected before parsing. The rest of the method keeps only the text
            // before the first '(' (unless '(' is at index 0) and turns every 'r' into '.', so
            // "1.02r03(xyz)" becomes "1.02.03" and parses as 1.2.3, because Version.Parse reads
            // the leading zeros as plain numbers.
            if (string.IsNullOrWhiteSpace(firmwareVersionString)) throw new ArgumentException();

            //'('がの出現位置を探す
            int idx = firmwareVersionString.IndexOf('(');
            //'('より前の文字列を取り出す
            if (0 < idx) firmwareVersionString = firmwareVersionString.Substring(0, idx);

            //.NETのバージョン解析に引っ掛けるために、文字列中の'r'を'.'に変換する
            return TdVersion.Parse(firmwareVersionString.Replace('r', '.'));
        }
        #endregion

        #region ToString()

        /// <summary>
        /// 一般的なバージョン表記の文字列表現を返す
        /// </summary>
        public string SimpleString { get { return string.Format("{0}.{1:D2}", this.Major, this.Minor); } }

        /// <summary>
        /// 詳細バージョン表記の文字列表現を返す
        /// </summary>
        public string DetailString { get { return string.Format("{0}.{1:D2}r{2:D2}", this.Major, this.Minor, this.Revision); } }
        #endregion

    }
    #endregion

}
