namespace Checker.Common.Interfaces
{
    /// <summary>
    /// Результат проверки одного адреса модулем
    /// </summary>
    public interface IResult
    {
        int ID { get; set; }
        string KEY { get; set; }
        string[] PARAMETERS { get; set; }
        bool ISVALID { get; set; }
    }
}
