/*
 * Sets up AutoMapper maps from two person record types into a device push-user request, and from a
 * device attendance response into an attendance item. Both person maps build the same UserItem
 * shape, with several type fields fixed at 0 and enums turned into integer codes by the private
 * helpers. The attendance map flattens the nested Info payload and decodes its picture through
 * GetByte.
 */
using VelraTro.Model;
using VelraTro.AutoMapper;
using VelraTro.Security.Hardware.HQVT.Request;
using VelraTro.Security.Hardware.HQVT.Response;
using VelraTro.Security.Model;
using VelraTro.Security.Model.Labor;
using System;
using System.Text.RegularExpressions;

namespace Microsoft.Extensions.DependencyInjection
{
    internal class AutoMapperConfigure : AutoMapperConfiguration
    {
        public override void Configure()
        {
            // Personnel keeps its identity data under IDCard, so name, nation, gender, birth and
            // address come from there, and IDNum fills both CustomId and IdCard.
            CreateMap<Personnel, PushUserRequest>()
                .ForMember(d => d.MessageId, opt => opt.MapFrom(s => s.Id))
                .ForMember(d => d.Info, opt =>
                {
                    opt.MapFrom(s => new UserItem
                    {
                        CustomId = s.IDCard.IDNum,
                        Name = s.IDCard.Name,
                        PersonType = 0,
                        TempCardType = 0,
                        Nation = NationToInt(s.IDCard.Nation),
                        Gender = GenderToInt(s.IDCard.Gender),
                        IdCard = s.IDCard.IDNum,
                        Birthday = s.IDCard.Birth.ToString("yyyy-MM-dd"),
                        Telnum1 = s.PhoneNum,
                        Native = string.Empty,
                        Address = s.IDCard.Address,
                        Notes = string.Empty,
                        CardType2 = 0,
                        CardType = 0,
                        PicURI = s.Mugshot
                    });
                });

            // Employees holds the same fields at top level, and its photo path is turned into an
            // absolute URI rather than passed through as Personnel's Mugshot is.
            CreateMap<Employees, PushUserRequest>()
                .ForMember(d => d.MessageId, opt => opt.MapFrom(s => s.MessageId))
                .ForMember(d => d.Info, opt =>
                {
                    opt.MapFrom(s => new UserItem
                    {
                        CustomId = s.IDNum,
                        Name = s.Name,
                        PersonType = 0,
                        TempCardType = 0,
                        Nation = NationToInt(s.Nation),
                        Gender = GenderToInt(s.Gender),
                        IdCard = s.IDNum,
                        Birthday = s.Birthday.ToString("yyyy-MM-dd"),
                        Telnum1 = s.Phone,
                        Native = string.Empty,
                        Address = s.Address,
                        Notes = string.Empty,
                        CardType2 = 0,
                        CardType = 0,
                        PicURI = s.PhotoPath.ImageAbsoluteUri()
                    });
                });

            // Status is 1 only when Direction equals "exit" ignoring case ("Exit" gives 1, "entry"
            // gives 0). Time goes through Convert.ToDateTime, so a string it cannot parse throws
            // during mapping.
            CreateMap<AttendResponse, AttendanceItem>()
                .ForMember(d => d.EmployeePin, opt => opt.MapFrom(s => s.Info.IdCard))
                .ForMember(d => d.IDNum, opt => opt.MapFrom(s => s.Info.IdCard))
                .ForMember(d => d.Name, opt => opt.MapFrom(s => s.Info.PersonName))
                .ForMember(d => d.Status, opt => opt.MapFrom(s => s.Info.Direction.Equals("exit", StringComparison.OrdinalIgnoreCase) ? 1 : 0))
                .ForMember(d => d.Verify, opt => opt.MapFrom(s => 15))
                .ForMember(d => d.Workcode, opt => opt.MapFrom(s => 0))
                .ForMember(d => d.Temperature, opt => opt.MapFrom(s => s.Info.Temperature))
                .ForMember(d => d.Sn, opt => opt.MapFrom(s => s.Info.FacesluiceId))
                .ForMember(d => d.Time, opt => opt.MapFrom(s => Convert.ToDateTime(s.Info.Time)))
                .ForMember(d => d.Type, opt => opt.MapFrom(s => (AttendanceItemType)0))
                .ForMember(d => d.FileData, opt => opt.MapFrom(s => GetByte(s.Info.Pic)));
        }

        private int NationToInt(Nation nation)
        {
            var n = (int)nation;
            // Any code above Nation.无 collapses to Nation.其他, so the emitted integer never exceeds
            // Nation.其他's value.
            if (n > (int)Nation.无) n = (int)Nation.其他;
            return n;
        }

        private Nation NationToString(int nation)
        {
            // Codes at or above Nation.其他 become Nation.zzz少数民族, while lower codes are cast
            // straight back to the enum.
            if (nation >= (int)Nation.其他) nation = (int)Nation.zzz少数民族;
            return (Nation)nation;
        }

        private Gender GetGender(int gender)
        {
            // Only 1 yields Female, and every other integer (0, 2, -1) yields Male.
            return (gender == 1) ? Gender.Female : Gender.Male;
        }

        private int GenderToInt(Gender gender)
        {
            // Female becomes 1 and all other values become 0, which matches the decoding in
            // GetGender.
            return (gender == Gender.Female) ? 1 : 0;
        }

        private byte[] GetByte(string base64String)
        {
            // The anchored pattern removes a leading prefix such as "data:image/jpeg;base64,"
            // before the whitespace trim, so plain base64 passes through unchanged.
            base64String = Regex.Replace(base64String, "^data:image/[^;]+;base64,", string.Empty).Trim();

            if (base64String.IsBase64String())
            {
                return Convert.FromBase64String(base64String);
            }

            // Input that is not valid base64 leaves FileData null instead of throwing.
            return null;
        }
    }
}
