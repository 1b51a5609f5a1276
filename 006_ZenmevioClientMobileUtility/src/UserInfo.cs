/*
 * Plain profile record for one user, with no logic: service switches, personal details, phone
 * numbers and e-mails, photo data and device information. The RelationStatus switches start
 * Unknown, except Enable_Group, which starts Decline. Reference fields other than contact start
 * null, and both bools start false.
 */
using Zenmevio.Client.Mobile.Poom;

namespace Zenmevio.Client.Mobile.Utility
{
    public class UserInfo
    {
        /// <summary>
        /// Starts null until assigned.
        /// </summary>
        public string version;
        
        //手机设备指示器状态
        public MobileDeviceStatus mobile_device_status_value = MobileDeviceStatus.unknow;
        
        /// <summary>
        /// Has no initializer, so it starts at 0, which is ServiceStatusCode.unknow.
        /// </summary>
        public ServiceStatusCode status;

        //服务提供开关
        public RelationStatus provsioning = RelationStatus.Unknown;

        //即时通信开关
        public RelationStatus Enable_Simple_Im = RelationStatus.Unknown;

        //会话开关
        public RelationStatus Enable_Im_Session = RelationStatus.Unknown;

        //群组服务开关
        public RelationStatus Enable_Group = RelationStatus.Decline;

        //是否启用对讲功能
        public RelationStatus Enable_Poc = RelationStatus.Unknown;

        //个人群组业务
        public RelationStatus Enable_Personal_Group = RelationStatus.Unknown;

        //交友匹配开关
        public RelationStatus Match_enabled = RelationStatus.Unknown;
              
        //可视会话
        public RelationStatus ivr_enabled = RelationStatus.Unknown;
       
        /// <summary>
        /// Each UserInfo creates its own Contact here, so contact is not null after construction.
        /// </summary>
        public Contact contact = new Contact();
        
        //昵称
        public string Name;

        //地址
        public string address;

        //变更URI
        public string ChangedUri;

        //生日
        public string BirthDate;

        //生日是否公开
        public bool birthday_valid;
        
        //礼仪年龄
        public string age;
        
        //国家
        public string Nation;

        //省份
        public string Province;

        //城市
        public string City;
              
        //血型
        public string BloodType;
                
        //个人头像CRC校验和
        public string PhotoCRC;

        //头像数据
        public byte[] PhotoData;

        //备注
        public string Memo;

        //生肖
        public string lunar_animal;

        //星座
        public string horoscope;

        //职业
        public string occupation;

        //兴趣
        public string hobby;

        //职务
        public string job_title;

        //住宅电话
        public string home_phone;

        //办公电话
        public string work_phone;

        //其他电话
        public string other_phone;

        //个人e-mail
        public string personal_email;

        //工作e-mail
        public string work_email;

        //其他e-mail
        public string other_email;

        //主e-mail
        public string primary_email;

        //公司
        public string Company;

        //公司主页
        public string Company_website;

        //手机信息
        public MobilePhoneInfo mobilePhoneInfo;
                
        //图像路径
        public string Photo_Path;

        /// <summary>
        /// Starts false until set.
        /// </summary>
        public bool _Is_Photo_Default = false;

        //地址开启
        public string address_enabled;
    }
}
