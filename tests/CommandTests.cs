/*
 * Checks the command items AttendanceService builds and the AutoMapper mappings between HQVT
 * messages and platform models, with no broker involved. The service is built directly, and each
 * item's Command text is parsed with JObject so that single keys can be checked. The mapping tests
 * go through ConvertHelper, which builds one mapper from the AutoMapperConfiguration subclasses
 * found in loaded assemblies.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using VelraTro.Common;
using VelraTro.Model;
using VelraTro.Security.Hardware.HQVT.Request;
using VelraTro.Security.Hardware.HQVT.Response;
using VelraTro.Security.Model;
using VelraTro.Security.Model.Labor;
using Xunit;

namespace VelraTro.Security.Hardware.HQVT.Tests
{
    /// <summary>
    /// 无需 MQTT 服务端的任务：命令项生成与映射
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets its own
        /// service; no test here reads the TestHandle passed in.
        /// </summary>
        private readonly AttendanceService _service = new AttendanceService(NullLoggerFactory.Instance, new TestHandle(), null);

        [Fact]
        public async Task AddOrUpdateUser_gives_the_EditPerson_command_and_its_md5()
        {
            // The nation lies after 无 in the enum and the gender is Female, so the asserts below
            // check that the nation is sent as 其他 (0) and the gender as 1.
            var employee = new Employees
            {
                IDNum = "110101199001021234", Name = "张三", Nation = Nation.zzz少数民族, Gender = Gender.Female,
                Birthday = new DateTime(1990, 1, 2), Pin = 7
            };

            // Assert.Single fails on zero or on several items, so this employee must yield exactly
            // one command item.
            var item = Assert.Single(await _service.AddOrUpdateUserAsync(employee));

            var command = JObject.Parse(item.Command);
            Assert.Equal("EditPerson", (string)command["operator"]);
            // The messageId inside the JSON must be the item's Id written as text.
            Assert.Equal(item.Id.ToString(), (string)command["messageId"]);
            Assert.Equal("110101199001021234", (string)command["info"]["customId"]);
            // Birthday is written year-month-day with a two-digit month and day, so month 1 and
            // day 2 become 01 and 02.
            Assert.Equal("1990-01-02", (string)command["info"]["birthday"]);
            Assert.Equal((int)Nation.其他, (int)command["info"]["nation"]);
            Assert.Equal(1, (int)command["info"]["gender"]);
            // JObject keys match case-sensitively, so only a key spelled exactly WiegandType
            // passes, unlike the camel-case keys above.
            Assert.NotNull(command["info"]["WiegandType"]);
            // Md5 must be the hex MD5 of the UTF-8 bytes of Command; the last argument ignores
            // case, so upper- and lower-case hex both pass.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(item.Command))), item.Md5, true);
            // ProducerCode and Version must be HQVT and 1.28, and Pin must be the employee's 7.
            Assert.Equal(("HQVT", "1.28", 7L), (item.ProducerCode, item.Version, item.Pin));
        }

        [Fact]
        public async Task DeleteUser_takes_EmployeePin_else_Pin()
        {
            // An EmployeePin with spaces around it must be trimmed to E01; a blank one falls back
            // to Pin, so the second call's customId is 5.
            var byEmployeePin = await _service.DeleteUserAsync(new QueryEmployeeInfo { EmployeePin = " E01 ", Pin = 5 });
            var byPin = await _service.DeleteUserAsync(new QueryEmployeeInfo { EmployeePin = " ", Pin = 5 });

            Assert.Equal("E01", (string)JObject.Parse(byEmployeePin.Command)["info"]["customId"]);
            Assert.Equal("5", (string)JObject.Parse(byPin.Command)["info"]["customId"]);
            Assert.Equal("DelPerson", (string)JObject.Parse(byPin.Command)["operator"]);
        }

        [Fact]
        public async Task ClearData_gives_DeleteAllPerson()
        {
            // The clear command carries no employee, and deleteall is compared as the string 1.
            var command = JObject.Parse((await _service.ClearDataAsync()).Command);

            Assert.Equal("DeleteAllPerson", (string)command["operator"]);
            Assert.Equal("1", (string)command["info"]["deleteall"]);
        }

        [Fact]
        public void Attend_record_maps_direction_and_photo()
        {
            // Map wraps one record in an AttendResponse and runs it through the shared mapper, so
            // each call varies only the direction and the picture.
            AttendanceItem Map(string direction, string pic) => ConvertHelper.Convert<AttendanceItem>(new AttendResponse
            {
                Info = new AttendItem { PersonName = "张三", IdCard = "110", Direction = direction, Pic = pic, Time = "2026-12-11 08:00:00" }
            });

            // A data URI with a base64 body must decode to the bytes 1, 2, 3, while text that is
            // not base64 must leave FileData null instead of failing the mapping.
            var exit = Map("exit", "data:image/jpeg;base64," + Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            var entry = Map("entr", "not base64!");

            Assert.Equal(new byte[] { 1, 2, 3 }, exit.FileData);
            Assert.Null(entry.FileData);
            // Direction exit maps to Status 1 and entr to 0; IdCard lands in EmployeePin, and the
            // time text is parsed to a DateTime.
            Assert.Equal((1, 0), (exit.Status, entry.Status));
            Assert.Equal(("张三", "110", new DateTime(2026, 12, 11, 8, 0, 0)), (exit.Name, exit.EmployeePin, exit.Time));
        }

        [Fact]
        public void Labor_personnel_maps_to_EditPerson_from_its_id_card()
        {
            // The name, ID number, gender and birth date are set only on the nested IDCard, so the
            // asserts check that the mapping reads them from there.
            var personnel = new Personnel
            {
                Id = 42, PhoneNum = "13800000000", Mugshot = "http://files/m.jpg",
                IDCard = new IDCard { IDNum = "220", Name = "李四", Gender = Gender.Male, Birth = new DateTime(1985, 5, 6) }
            };

            var request = ConvertHelper.Convert<PushUserRequest>(personnel);

            // The numeric Id 42 must become the string MessageId 42 and the operator EditPerson;
            // Male is sent as 0, and Birth is written year-month-day.
            Assert.Equal(("42", "EditPerson"), (request.MessageId, request.Operator));
            Assert.Equal(("220", "李四", 0, "1985-05-06"), (request.Info.CustomId, request.Info.Name, request.Info.Gender, request.Info.Birthday));
            // PhoneNum goes to Telnum1, and an absolute Mugshot address must be kept unchanged as
            // PicURI.
            Assert.Equal(("13800000000", "http://files/m.jpg"), (request.Info.Telnum1, request.Info.PicURI));
        }
    }
}
