/*
 * The upload task's resume data type, which adds no fields.
 */
using TorveZo.Hqx.Service.Engine.Tasks;

namespace TorveZo.Hqx.Service.Engine.Tasks.DropBox
{
    public class UploadResumeData : ThreadTaskResumeData
    {

    }
}
