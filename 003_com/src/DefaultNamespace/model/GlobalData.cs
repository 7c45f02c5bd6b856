/*
 * Holds process-wide data in one shared instance, such as the login notice.
 */
namespace DefaultNamespace.model
{
    public class GlobalData
    {
        public static GlobalData Instance { get; } = new GlobalData();

        /// <summary>
        /// 登录时服务器下发的公告
        /// </summary>
        public string LoginNotice { get; set; }
    }
}
