/*
 * Holds the manufacturer and model texts of the Platform partial class.
 */
namespace SOLNOTEC.SDK.Lutron.HomeWorksQS {

    public partial class Platform {

        private static string _manufacturer = "Lutron";

        private static string _model = "HomeWorks QS";

    }

}
