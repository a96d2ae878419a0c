/*
 * Email types numbered from 1. No member has 0 or 15, so casting either value gives an unnamed
 * value whose ToString is just the number.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum EmailTypeEnum
    {
        Welcome = 1,

        EmailConfirmation = 2,

        PasswordReset = 3,

        VpnDeployment = 4,

        PaymentConfirmation = 5,

        SubscriptionRenewal = 6,

        ContactFormResponse = 7,

        PromotionalOffer = 8,

        EmailConfirmationReminder = 9,

        ProductAnnouncement = 10,

        WinBack = 11,

        Newsletter = 12,

        ReferralProgram = 13,

        SetPasswordInvitation = 14,

        /// <summary>
        /// WelcomeSso jumps from 14 to 16 and leaves 15 unused.
        /// </summary>
        WelcomeSso = 16,

        ClientOutreach = 17,

        CheckIn = 18,

        HighIntentFollowUp = 19,

        BusinessOutreach = 20,

        BusinessOutreachFollowUp = 21,

        BusinessOutreachFinal = 22,

        PaymentFailed = 23
    }
}
