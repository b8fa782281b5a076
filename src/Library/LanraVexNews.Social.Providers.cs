namespace EvriRen.Modules.LanraVexNews.Social.Providers
{
    /// <summary>Column names of the author and group rows.</summary>
    public class DataProvider
    {
        public const string FieldGroupId = "GroupId";
        public const string FieldGroupName = "GroupName";
        public const string FieldDisplayName = "DisplayName";
        public const string FieldUserId = "UserId";
    }
}
