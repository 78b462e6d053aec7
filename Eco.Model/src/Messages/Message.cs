/*
 * Two message types: an empty marker for selecting all experiments, and one carrying an assay
 * together with the role to render.
 */
namespace Eco.Model.Messages
{
    public class SelectAllExperiments
    {
        public SelectAllExperiments()
        {
        }
    }

    public class RenderAssayRole
    {
        public Assay Assay { get; set; }
        public AssayRole AssayRole { get; set; }

        public RenderAssayRole(Assay assay, AssayRole assayRole)
        {
            Assay = assay;
            AssayRole = assayRole;
        }
    }
}
