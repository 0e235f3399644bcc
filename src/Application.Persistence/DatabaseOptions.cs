/*
 * Holds settings that AddDatabase reads once, at registration, to decide whether to drop or
 * recreate the database and whether to log sensitive data.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Persistence;

public class DatabaseOptions : IOptions
{
    public string Position => "Database";

    public bool RecreateOnStartup { get; set; }

    public bool RecreateOnFailure { get; set; }

    public bool EnableSensitiveDataLogging { get; set; }

    public string DatabasePool { get; set; }
}
