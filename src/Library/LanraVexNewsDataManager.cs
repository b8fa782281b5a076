namespace LanraVexNewsDataManager
{
    public class Sylano
    {
        /// <summary>Result codes of the registration data methods.</summary>
        public enum Response : byte
        {
            Success = 1
        }
    }
}
