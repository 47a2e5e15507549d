/*
 * Pairs a success flag with a message, which the list result classes inherit.
 */
namespace IxbeLia.Dto.Communication
{
    public class BaseResponseResultDto
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
