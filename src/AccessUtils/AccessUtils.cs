using System;
using System.Data;

namespace AccessUtils
{
    /// <summary>
    /// The tables the readers hand their users, fingers and logs over in.
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// This method is to generate the user table: one row per user, with its fingers, faces and palms.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            return GenerateTable("Users", "EnrollNumber", typeof(int), "Name", typeof(string), "Password", typeof(string), "Privilege", typeof(int),
                "Enabled", typeof(bool), "CardNumber", typeof(string), "Fingers", typeof(DataTable), "HasAccess", typeof(bool),
                "CardCustomID", typeof(int), "Faces", typeof(DataTable), "Palms", typeof(DataTable));
        }

        /// <summary>
        /// This method is to generate the finger table: one row per finger, with its template.
        /// </summary>
        public static DataTable GenerateFingerTable()
        {
            return GenerateTable("Fingers", "FingerIndex", typeof(int), "Template", typeof(string), "Size", typeof(int), "TemplateBytes", typeof(byte[]));
        }

        /// <summary>
        /// This method is to generate the log table: one row per record.
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            return GenerateTable("Log", "EnrollNumber", typeof(string), "VerifyMode", typeof(int), "InOutMode", typeof(int), "DoorNumber", typeof(int),
                "Date", typeof(DateTime), "WorkCode", typeof(string), "TnaEvent", typeof(int));
        }

        private static DataTable GenerateTable(string name, params object[] columns)
        {
            DataTable table = new DataTable(name);
            for (int i = 0; i < columns.Length; i += 2)
            {
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
            return table;
        }
    }
}
