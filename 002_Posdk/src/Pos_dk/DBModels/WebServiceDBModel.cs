namespace Pos_dk.DBModels
{
    /// <summary>
    /// One web shop setting row as read from the database: Name is the setting, Link its value.
    /// </summary>
    public class WebServiceDBModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
    }
}
