/*
 * Checks a typed name against an allowed character set and shows the result on the text box and
 * label.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Cysafen.Knight.Main4.KnightUserControls.SiteManager
{
    /// <summary>
    /// 名称的字符规则
    /// </summary>
    public static class CharacterRules
    {
        /// <summary>
        /// 名称只能由字母、数字、点、下划线和横线组成
        /// </summary>
        private static readonly Regex NameRule = new Regex(@"^[A-Za-z0-9._-]*$");

        /// <summary>
        /// 检查名称是否符合命名规则：不符合时文本框的字变红，标签显示提示；符合时恢复标签原来的文字
        /// </summary>
        /// <param name="text">名称</param>
        /// <param name="box">输入名称的文本框</param>
        /// <param name="label">显示提示的标签</param>
        public static void CheckName(string text, TextBox box, Label label)
        {
            // 标签原来的文字记在Tag里，以便恢复
            if (label.Tag == null)
                label.Tag = label.Text;
            // Null is treated as empty, and because the pattern uses *, an empty name passes; for
            // example "site_1.0" passes while "my site" fails on the space.
            if (NameRule.IsMatch(text ?? string.Empty))
            {
                // Restores the system colours and the label text saved in Tag on the first call.
                box.ForeColor = SystemColors.WindowText;
                label.ForeColor = SystemColors.ControlText;
                label.Text = (string)label.Tag;
            }
            else
            {
                // Only colours and label text change; the input is not altered or rejected here.
                box.ForeColor = Color.Red;
                label.ForeColor = Color.Red;
                label.Text = "名称不合规则";
            }
        }
    }
}
