namespace BBThermostatDefinitions
{
    /// <summary>
    /// Mutable data holder with public setters and no validation or constructor, so any property
    /// left unset reads as zero and can't be told apart from a real zero.
    /// </summary>
    public class BBThermostatDefinition
    {
        public float temp { get; set; }
        public int tmode { get; set; }
        public int fmode { get; set; }
        public float t_heat { get; set; }
        public float t_cool { get; set; }
        public int ttarget { get; set; }
        public int program_mode { get; set; }
        public int tstate { get; set; }
        public int fstate { get; set; }
        public float humidity { get; set; }
        public int hold { get; set; }
    }
}
