/*
 * Keeps and queries each program's lite-registration state, which is read through
 * RegistrationApi.GetProgramById and written back with RegistrationApi.StoreRegistration. It
 * answers whether the feature applies and whether the stored activation matches the app's major
 * version. It also reports whether an activation link went out recently, and it marks or resets
 * activation. Separately, it checks an offline unlock key by comparing a weighted character sum of
 * the key with a letter sum of the app name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AlbeLix.Helper;
using AlbeLix.Models;
using Program = GarmeTo.Model.DataTransferObjects.Program;
using Version = GarmeTo.Model.DataTransferObjects.Version;

namespace PrinoTia.Model.Api
{
    public static class LiteRegistrationApi
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static bool NeedLiteRegistration(AppInformation appInformation)
        {
            // Throws rather than returning false, so callers must pass an AppInformation with
            // Features set; StartRegistration runs CheckModelParameter first, which checks both.
            if (appInformation == null || appInformation.Features == null)
            {
                throw new ArgumentException("parameter: appInformation not valid. Is null or Features is null");
            }

            return appInformation.Features.LiteRegistration;
        }

        public static bool ValidateProgramByKey(string name, string key)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // Each key char is weighted by GetValueOfChar and summed. For example, "I-9" gives 1 +
            // 0 + 9 = 10.
            var sum = key.Sum(t => GetValueOfChar(t));

            // A key is also accepted if its sum equals that of the fixed literal, and such a key
            // passes for any app name.
            return sum == GetDigitSum(name) || sum == GetDigitSum("Obrotia");
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static bool HasLiteReg(AppInformation appInformation)
        {
            if (appInformation == null || String.IsNullOrWhiteSpace(appInformation.AppId) || String.IsNullOrWhiteSpace(appInformation.Version))
            {
                return false;
            }

            Program program = RegistrationApi.GetProgramById(appInformation.AppId);
            if (program == null || program.LiteRegistration == null)
            {
                return false;
            }

            // An activation stored for a different major version does not count, so a new major
            // version needs registering again.
            return program.LiteRegistration.Activated && program.LiteRegistration.Version.Major == ApplicationHelper.GetMajorVersion(appInformation);
        }

        public static bool WasActivationLinkSendForProgram(string appId, int days = 14)
        {
            Program program = RegistrationApi.GetProgramById(appId);
            if (program == null)
            {
                return false;
            }


            var daysSinceActivationLinkWasSent = ActivationLinkWasSendForProgram(program);
            if (daysSinceActivationLinkWasSent == -1)
            {
                return false;
            }

            // The limit is inclusive. With the default 14, a link sent 14 days ago still counts
            // and one sent 15 days ago does not.
            if (daysSinceActivationLinkWasSent > days)
            {
                return false;
            }

            return true;
        }

        public static bool ResetActivationLinkDateForProgram(string appId)
        {
            Program program = RegistrationApi.GetProgramById(appId);
            if (program == null)
            {
                return false;
            }

            // DateTime.MinValue is the not-sent marker that ActivationLinkWasSendForProgram maps
            // to -1.
            program.LiteRegistration.ActivationLinkSend = DateTime.MinValue;
            program.LiteRegistration.Activated = false;
            RegistrationApi.StoreRegistration();
            return true;
        }

        public static bool MarkLiteRegistrationForProgram(AppInformation appInformation)
        {
            Program program = RegistrationApi.GetProgramById(appInformation.AppId);
            if (program == null)
            {
                return false;
            }

            var version = RegistrationApi.GetRegisteredVersionForProgram(appInformation, program);

            // Creates the lite-registration record on first activation and otherwise keeps the
            // existing one, so its ActivationLinkSend date survives.
            program.LiteRegistration = program.LiteRegistration ?? new GarmeTo.Model.DataTransferObjects.LiteRegistration();
            program.LiteRegistration.Version = version;
            program.LiteRegistration.Activated = true;

            RegistrationApi.StoreRegistration();

            return true;
        }

        private static int ActivationLinkWasSendForProgram(Program program)
        {
            if (program == null)
            {
                return -1;
            }

            if (program.LiteRegistration == null)
            {
                return -1;
            }

            if (program.LiteRegistration.ActivationLinkSend == DateTime.MinValue)
            {
                return -1;
            }


            // The cast truncates, so a link sent 3.9 days ago gives 3. The -1 returned above means
            // no link is on record.
            return (int)(DateTime.Now - program.LiteRegistration.ActivationLinkSend).TotalDays;
        }

        private static int GetDigitSum(string s)
        {
            // Each char counts its code minus 65, so 'A' is 0 and 'a' is 32. For "AB" the sum is
            // 1, which is below 10 and so becomes 50.
            var digitSum = s.Sum(t => t - 65);
            if (digitSum < 10)
            {
                digitSum = 50;
            }

            return digitSum;
        }

        private static int GetValueOfChar(char ch)
        {
            if ((ch == 'i') || (ch == 'I'))
            {
                return 1;
            }

            if (((ch <= '9') && (ch >= '1')) || (ch == '0'))
            {
                return int.Parse(ch.ToString() ?? "");
            }

            if ((ch == '-') || (ch == ' ') || (ch == '_'))
            {
                return 0;
            }

            // Any other char weighs (code - 65) * 4: 'A' gives 0, 'B' gives 4 and 'a' gives 128.
            // Chars below 'A', such as '.', give negative values.
            return (ch - 65) * 4;
        }
    }
}
