namespace PvDotNet { public class PvSystem { } }
