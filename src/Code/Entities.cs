/*
 * Plain data types. A module keeps its settings as XML in Arguments, which for Site deserializes
 * into CMSSite.
 */
namespace Base.Business.Entities {

    /// <summary>
    /// TriStateInvalid takes the value 2.
    /// </summary>
    public enum enCETriState { False = 0, True = 1, TriStateInvalid }

    public enum enCESystemRole { SuperX = 1 }

    public enum enCEModule { Site = 1 }

    public class CEModule {

        public int ModuleID { get; set; }

        public string Arguments { get; set; }

        public string ArgumentsJSON { get; set; }

    }

}

namespace Base.Business.Entities.ModuleSetting {

    /// <summary>
    /// SingleFormsSingleUIMode is 0 and SingleWindowsMultipleUIMode is 1.
    /// </summary>
    public enum enCAuthenticationContextType { SingleFormsSingleUIMode, SingleWindowsMultipleUIMode }

    public class CMSSite {

        public enCAuthenticationContextType AuthenticationContextType { get; set; }

    }

}
