/*
 * Three HTTP version choices with fixed numbers, Auto being 0.
 */
namespace ElriBex.Proself.ProselfDisk.Common
{
    /// <summary>
    /// 使用するHTTPバージョン（設定ファイルには数値で保存）
    /// </summary>
    public enum HTTPVersion
    {
        Auto = 0,
        VER10 = 1,
        VER11 = 2
    }
}
