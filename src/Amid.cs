/*
 * Static catalog of the string identifiers for the moments at which an ad can be shown. Each value
 * is a hyphen-separated triple. The first part picks the branch: 0 for Positive, 1 for Negative, 2
 * for Neutral. The second part picks a subgroup within that branch, with 0 standing for the branch
 * itself. The third part picks a specific event within the subgroup, with 0 standing for the
 * subgroup itself. Each constant name spells out the same path with underscores, so
 * Positive_Win_MatchWon is "0-3-1". The class holds only constants and has no behavior.
 */
namespace Calrora
{
    /// <summary>
    /// Identifiers of the moments at which an ad can be shown.
    /// </summary>
    public static class Amid
    {
        /// <summary>
        /// Root of the positive branch. Both lower parts are 0, so "0-0-0" names the whole branch
        /// rather than any subgroup. These are const fields, so calling assemblies compile the
        /// literal into themselves, and a changed value reaches another assembly only after that
        /// assembly is rebuilt.
        /// </summary>
        public const string Positive = "0-0-0";
        public const string Positive_Achievement = "0-1-0";
        public const string Positive_Achievement_LevelCompleted = "0-1-1";
        public const string Positive_Achievement_ChallengeCompleted = "0-1-2";
        public const string Positive_Achievement_CollectionCompleted = "0-1-3";
        public const string Positive_Achievement_MasteryAchieved = "0-1-4";
        public const string Positive_Achievement_CourseCompleted = "0-1-5";
        public const string Positive_Achievement_SkillMastered = "0-1-6";
        public const string Positive_Achievement_CertificateEarned = "0-1-7";
        public const string Positive_Achievement_HighScore = "0-1-8";
        public const string Positive_Achievement_WorldRecord = "0-1-9";
        /// <summary>
        /// Prize subgroup, number 2 of the positive branch. "0-2-0" is a prize of no specific kind,
        /// and its children run from "0-2-1" to "0-2-9" under the same "0-2" prefix.
        /// </summary>
        public const string Positive_PrizeAwarded = "0-2-0";
        public const string Positive_PrizeAwarded_CurrencyAwarded = "0-2-1";
        public const string Positive_PrizeAwarded_PremiumCurrencyAwarded = "0-2-2";
        public const string Positive_PrizeAwarded_ItemAwarded = "0-2-3";
        public const string Positive_PrizeAwarded_CosmeticItemAwarded = "0-2-4";
        public const string Positive_PrizeAwarded_CharacterUnlocked = "0-2-5";
        public const string Positive_PrizeAwarded_VehicleUnlocked = "0-2-6";
        public const string Positive_PrizeAwarded_BattlePassReward = "0-2-7";
        public const string Positive_PrizeAwarded_DailyReward = "0-2-8";
        public const string Positive_PrizeAwarded_MilestoneReward = "0-2-9";
        /// <summary>
        /// Win subgroup, number 3. Its third parts run from 1 to 9, and "0-3-0" stands for a win of
        /// no listed kind.
        /// </summary>
        public const string Positive_Win = "0-3-0";
        public const string Positive_Win_MatchWon = "0-3-1";
        public const string Positive_Win_TournamentWon = "0-3-2";
        public const string Positive_Win_BossDefeated = "0-3-3";
        public const string Positive_Win_PerfectScore = "0-3-4";
        public const string Positive_Win_SpeedrunRecord = "0-3-5";
        public const string Positive_Win_SeasonCompleted = "0-3-6";
        public const string Positive_Win_CampaignCompleted = "0-3-7";
        public const string Positive_Win_CompetitionWon = "0-3-8";
        public const string Positive_Win_QuestCompleted = "0-3-9";
        /// <summary>
        /// Task-completion subgroup, number 4, with nine specific events from "0-4-1" to "0-4-9".
        /// </summary>
        public const string Positive_TaskCompleted = "0-4-0";
        public const string Positive_TaskCompleted_GoalAchieved = "0-4-1";
        public const string Positive_TaskCompleted_ReminderCompleted = "0-4-2";
        public const string Positive_TaskCompleted_MissionAccomplished = "0-4-3";
        public const string Positive_TaskCompleted_TutorialCompleted = "0-4-4";
        public const string Positive_TaskCompleted_WorkoutFinished = "0-4-5";
        public const string Positive_TaskCompleted_LearningMilestone = "0-4-6";
        public const string Positive_TaskCompleted_GoalStreak = "0-4-7";
        public const string Positive_TaskCompleted_ExerciseCompleted = "0-4-8";
        public const string Positive_TaskCompleted_MeditationFinished = "0-4-9";
        /// <summary>
        /// Progress subgroup, number 5. Like the other full positive subgroups, it ends at third
        /// part 9.
        /// </summary>
        public const string Positive_ProgressMade = "0-5-0";
        public const string Positive_ProgressMade_LevelUp = "0-5-1";
        public const string Positive_ProgressMade_SkillIncreased = "0-5-2";
        public const string Positive_ProgressMade_NewAreaUnlocked = "0-5-3";
        public const string Positive_ProgressMade_CharacterEvolution = "0-5-4";
        public const string Positive_ProgressMade_BaseUpgraded = "0-5-5";
        public const string Positive_ProgressMade_EquipmentEnhanced = "0-5-6";
        public const string Positive_ProgressMade_AbilityLearned = "0-5-7";
        public const string Positive_ProgressMade_ResourceMilestone = "0-5-8";
        public const string Positive_ProgressMade_PersonalBest = "0-5-9";
        /// <summary>
        /// Social subgroup, number 6. It stops at "0-6-8", so subgroups do not share a fixed number
        /// of children.
        /// </summary>
        public const string Positive_Social = "0-6-0";
        public const string Positive_Social_FriendRequestAccepted = "0-6-1";
        public const string Positive_Social_TeamFormed = "0-6-2";
        public const string Positive_Social_GuildCreated = "0-6-3";
        public const string Positive_Social_ContentShared = "0-6-4";
        public const string Positive_Social_CommunityMilestone = "0-6-5";
        public const string Positive_Social_CollaborationSuccess = "0-6-6";
        public const string Positive_Social_FriendMessageReceived = "0-6-7";
        public const string Positive_Social_EventAnnouncement = "0-6-8";
        /// <summary>
        /// Content-creation subgroup, number 7, with four children. Its PlaylistCreated is "0-7-4",
        /// while Neutral_Media_PlaylistCreated is "2-5-11". A leaf name alone therefore does not
        /// identify a value; the full path does.
        /// </summary>
        public const string Positive_ContentCreation = "0-7-0";
        public const string Positive_ContentCreation_PostPublished = "0-7-1";
        public const string Positive_ContentCreation_MediaUploaded = "0-7-2";
        public const string Positive_ContentCreation_StoryPosted = "0-7-3";
        public const string Positive_ContentCreation_PlaylistCreated = "0-7-4";
        /// <summary>
        /// Financial subgroup, number 8. It is the last positive subgroup and its children run from
        /// 1 to 7.
        /// </summary>
        public const string Positive_Financial = "0-8-0";
        public const string Positive_Financial_PaymentReceived = "0-8-1";
        public const string Positive_Financial_SaleCompleted = "0-8-2";
        public const string Positive_Financial_FundraisingGoalMet = "0-8-3";
        public const string Positive_Financial_BudgetTargetMet = "0-8-4";
        public const string Positive_Financial_SubscriptionRenewed = "0-8-5";
        public const string Positive_Financial_ProfitMilestone = "0-8-6";
        public const string Positive_Financial_SavingsGoalMet = "0-8-7";
        /// <summary>
        /// Root of the negative branch. The first part 1 marks it, and both lower parts are 0.
        /// </summary>
        public const string Negative = "1-0-0";
        /// <summary>
        /// Loss subgroup "1-1", with nine specific events from "1-1-1" to "1-1-9".
        /// </summary>
        public const string Negative_Loss = "1-1-0";
        public const string Negative_Loss_LevelFailed = "1-1-1";
        public const string Negative_Loss_GameOver = "1-1-2";
        public const string Negative_Loss_MatchLost = "1-1-3";
        public const string Negative_Loss_TournamentElimination = "1-1-4";
        public const string Negative_Loss_BossFightFailed = "1-1-5";
        public const string Negative_Loss_TimeOut = "1-1-6";
        public const string Negative_Loss_ResourceDepleted = "1-1-7";
        public const string Negative_Loss_TeamEliminated = "1-1-8";
        public const string Negative_Loss_PenaltyReceived = "1-1-9";
        /// <summary>
        /// Missed-objective subgroup "1-2", with six children.
        /// </summary>
        public const string Negative_MissedObjective = "1-2-0";
        public const string Negative_MissedObjective_StreakLost = "1-2-1";
        public const string Negative_MissedObjective_TargetMissed = "1-2-2";
        public const string Negative_MissedObjective_QuestFailed = "1-2-3";
        public const string Negative_MissedObjective_ChallengeFailed = "1-2-4";
        public const string Negative_MissedObjective_DeadlineMissed = "1-2-5";
        public const string Negative_MissedObjective_GoalAbandoned = "1-2-6";
        /// <summary>
        /// Setback subgroup "1-3", with six children, from losing items or currency to broken
        /// equipment.
        /// </summary>
        public const string Negative_Setback = "1-3-0";
        public const string Negative_Setback_ItemLost = "1-3-1";
        public const string Negative_Setback_CurrencyLost = "1-3-2";
        public const string Negative_Setback_ProgressReset = "1-3-3";
        public const string Negative_Setback_RankDecreased = "1-3-4";
        public const string Negative_Setback_CharacterDeath = "1-3-5";
        public const string Negative_Setback_EquipmentBroken = "1-3-6";
        /// <summary>
        /// Negative social subgroup "1-4", with a single child "1-4-1". Subgroup numbers repeat
        /// across branches (Positive_Social is "0-6"), so a second part means something only
        /// together with its first part.
        /// </summary>
        public const string Negative_Social = "1-4-0";
        public const string Negative_Social_TeamDisbanded = "1-4-1";
        /// <summary>
        /// Root of the neutral branch, marked by first part 2.
        /// </summary>
        public const string Neutral = "2-0-0";
        /// <summary>
        /// State-change subgroup "2-1", covering game start, pause and resume and settings or
        /// profile changes.
        /// </summary>
        public const string Neutral_StateChange = "2-1-0";
        public const string Neutral_StateChange_GameStarted = "2-1-1";
        public const string Neutral_StateChange_GamePaused = "2-1-2";
        public const string Neutral_StateChange_GameResumed = "2-1-3";
        public const string Neutral_StateChange_SettingsChanged = "2-1-4";
        public const string Neutral_StateChange_ProfileUpdated = "2-1-5";
        /// <summary>
        /// Content subgroup "2-2", with eight children from viewing to searching.
        /// </summary>
        public const string Neutral_Content = "2-2-0";
        public const string Neutral_Content_PostViewed = "2-2-1";
        public const string Neutral_Content_MediaPlayed = "2-2-2";
        public const string Neutral_Content_StoryViewed = "2-2-3";
        public const string Neutral_Content_CommentAdded = "2-2-4";
        public const string Neutral_Content_RatingGiven = "2-2-5";
        public const string Neutral_Content_ContentSaved = "2-2-6";
        public const string Neutral_Content_ShareInitiated = "2-2-7";
        public const string Neutral_Content_SearchPerformed = "2-2-8";
        /// <summary>
        /// Scheduling subgroup "2-3", with six children.
        /// </summary>
        public const string Neutral_Scheduling = "2-3-0";
        public const string Neutral_Scheduling_EventCreated = "2-3-1";
        public const string Neutral_Scheduling_ReminderSet = "2-3-2";
        public const string Neutral_Scheduling_CalendarUpdated = "2-3-3";
        public const string Neutral_Scheduling_AppointmentMade = "2-3-4";
        public const string Neutral_Scheduling_TaskScheduled = "2-3-5";
        public const string Neutral_Scheduling_AlertCreated = "2-3-6";
        /// <summary>
        /// E-commerce subgroup "2-4", with seven children.
        /// </summary>
        public const string Neutral_ECommerce = "2-4-0";
        public const string Neutral_ECommerce_CartUpdated = "2-4-1";
        public const string Neutral_ECommerce_WishlistChanged = "2-4-2";
        public const string Neutral_ECommerce_ProductViewed = "2-4-3";
        public const string Neutral_ECommerce_PriceChecked = "2-4-4";
        public const string Neutral_ECommerce_ShippingSelected = "2-4-5";
        public const string Neutral_ECommerce_PaymentMethod = "2-4-6";
        public const string Neutral_ECommerce_ReviewSubmitted = "2-4-7";
        /// <summary>
        /// Media subgroup "2-5", the largest subgroup, whose third part reaches 14.
        /// </summary>
        public const string Neutral_Media = "2-5-0";
        public const string Neutral_Media_TrackStarted = "2-5-1";
        public const string Neutral_Media_TrackCompleted = "2-5-2";
        public const string Neutral_Media_PodcastEpisodePlaying = "2-5-3";
        public const string Neutral_Media_VideoStarted = "2-5-4";
        public const string Neutral_Media_LivestreamJoined = "2-5-5";
        public const string Neutral_Media_RadioStationChanged = "2-5-6";
        public const string Neutral_Media_PlaylistStarted = "2-5-7";
        public const string Neutral_Media_QueueUpdated = "2-5-8";
        public const string Neutral_Media_NewReleaseFound = "2-5-9";
        /// <summary>
        /// From here the third part has two digits, so values are not all five characters long.
        /// Sorting them as strings puts "2-5-10" before "2-5-2", so split and parse the parts when
        /// numeric order matters.
        /// </summary>
        public const string Neutral_Media_AddedToLibrary = "2-5-10";
        public const string Neutral_Media_PlaylistCreated = "2-5-11";
        public const string Neutral_Media_QueueAdded = "2-5-12";
        public const string Neutral_Media_FavoriteMarked = "2-5-13";
        public const string Neutral_Media_PlaylistShared = "2-5-14";
    }
}
