/*
 * Groups shared enumerations; ExcelDataOptionsFormType declares no named values.
 */
namespace Realtime.Common.Resources
{
    public static class Enums
    {
        public enum ExcelDataOptionsFormType
        {
        }
    }
}
