namespace Checker.Common
{
    /// <summary>
    /// Общие перечисления модулей
    /// </summary>
    public static class Enumerations
    {
    }
}
