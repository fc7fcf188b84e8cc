namespace Alvotor.Logging
{
    /// <summary>
    /// Who logs: the kind of component and the instance of it.
    /// </summary>
    public class LogMessageSource
    {
        public string Name { get; private set; }
        public string Instance { get; private set; }

        public LogMessageSource(string name, string instance)
        {
            Name = name;
            Instance = instance;
        }

        public override string ToString()
        {
            return Name + " (" + Instance + ")";
        }
    }
}
