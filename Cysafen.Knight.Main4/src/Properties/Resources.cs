/*
 * Supplies the form images as blank bitmaps of fixed sizes.
 */
using System.Drawing;

namespace Cysafen.Knight.Main4.Properties
{
    /// <summary>
    /// 窗体用到的图片。这里都是空白的占位图片。
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Each property call creates a new Bitmap, so every access returns a separate instance
        /// that the caller owns.
        /// </summary>
        private static Bitmap Blank(int width, int height)
        {
            return new Bitmap(width, height);
        }

        /// <summary>上移按钮</summary>
        internal static Bitmap Up { get { return Blank(16, 16); } }

        /// <summary>下移按钮</summary>
        internal static Bitmap Down { get { return Blank(16, 16); } }

        /// <summary>选择文件夹</summary>
        internal static Bitmap 文件夹1 { get { return Blank(16, 16); } }

        /// <summary>删除</summary>
        internal static Bitmap cha { get { return Blank(16, 16); } }

        /// <summary>添加</summary>
        internal static Bitmap 绿加1 { get { return Blank(16, 16); } }

        /// <summary>正在加载</summary>
        internal static Bitmap loading { get { return Blank(20, 20); } }
    }
}
