/*
 * Plain data holders for a user's profile and related settings, with no behavior of their own.
 * UserInfoModel gathers the user's identity, role, school, two area records, lists of functions,
 * modules and banners, and a refresh marker. UserInfoAgentModel carries banner images, a QR code
 * and a Kefu contact record. InviolableF describes a module and its status. Every reference
 * property starts as null until something assigns it.
 */
using System.Collections.Generic;

namespace ST.Models.UserInfos
{
    /// <summary>
    /// Every field is nullable, so a value that was never set stays null instead of becoming 0.
    /// </summary>
    public class InviolableF
    {
        public int? module { get; set; }

        public string module_name { get; set; }

        public int? module_status { get; set; }

        public int? legal_number { get; set; }
    }

    public class UserInfoAgentModel
    {
        public List<string> banner { get; set; }

        public string qrcode { get; set; }

        public string description { get; set; }

        /// <summary>
        /// Nothing here creates this object, so it stays null until a caller assigns it.
        /// </summary>
        public Kefu kefu { get; set; }
    }

    /// <summary>
    /// 客服信息
    /// </summary>
    public class Kefu
    {
        public int service_type { get; set; }

        public string phone { get; set; }

        public string qq { get; set; }

        public string worktime { get; set; }
    }
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfoModel
    {
        public string user_avatar { get; set; }
        public int user_role { get; set; }
        public string user_name { get; set; }
        public string user_phone { get; set; }
        public string user_email { get; set; }
        public int school_id { get; set; }
        /// <summary>
        /// Because this is typed as object, it can hold a value of any type; read its runtime type
        /// before using it as a date or text.
        /// </summary>
        public object user_birthday { get; set; }
        /// <summary>
        /// Unlike school_id, this is nullable, so "no agent" can be told apart from an agent id of
        /// 0.
        /// </summary>
        public int? agent_id { get; set; }
        public int app_editable { get; set; }
        public string school_name { get; set; }
        public User_Area user_area { get; set; }
        public int is_test { get; set; }
        public int is_virtual { get; set; }
        public string stu_growup { get; set; }
        public float precision { get; set; }
        public School_Area school_area { get; set; }

        /// <summary>
        /// 消息数
        /// </summary>
        public string message_num { get; set; }

        //年级区域
        public string grade_area { get; set; }

        /// <summary>
        /// These lists default to null, not empty, so check them before iterating.
        /// </summary>
        public List<Function> function { get; set; }
        public List<Module> module { get; set; }
        public List<Banner> banner { get; set; }

        /// <summary>
        /// 切换账号后是否需要刷新页面标记
        /// </summary>
        public bool NeedToRefresh { get; set; }
    }

    /// <summary>
    /// Has the same fields as School_Area but is a separate type, so an instance of one can't be
    /// assigned to the other without copying each field.
    /// </summary>
    public class User_Area
    {
        public int area_id { get; set; }
        public int parent_area_id { get; set; }
        public string full_name { get; set; }
        public object short_name { get; set; }
        public int sort { get; set; }
        public object key { get; set; }
        public int province_id { get; set; }
        public string province_name { get; set; }
        public int city_id { get; set; }
        public string city_name { get; set; }
    }

    public class School_Area
    {
        public int area_id { get; set; }
        public int parent_area_id { get; set; }
        public string full_name { get; set; }
        public object short_name { get; set; }
        public int sort { get; set; }
        public object key { get; set; }
        public int province_id { get; set; }
        public string province_name { get; set; }
        public int city_id { get; set; }
        public string city_name { get; set; }
    }

    /// <summary>
    /// Function and Module have identical all-string fields, so sorting by sort is textual unless
    /// it is parsed: "10" orders before "9".
    /// </summary>
    public class Function
    {
        public string id { get; set; }
        public string sort { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string module { get; set; }
        public string visible { get; set; }
    }

    public class Module
    {
        public string id { get; set; }
        public string sort { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string module { get; set; }
        public string visible { get; set; }
    }

    /// <summary>
    /// Unlike UserInfoAgentModel.banner, which holds plain strings, each entry here pairs an image
    /// source with its own id and sort.
    /// </summary>
    public class Banner
    {
        public string id { get; set; }
        public string sort { get; set; }
        public string imgsource { get; set; }
    }
}
