namespace Yummy.Worker;

// Enum types
public enum Gender { Female, Male, Other }
