using GalraLin.SDK;

namespace Valrinor.SDK
{
    /// <summary>
    /// A result that carries the parsed content of its answer.
    /// </summary>
    public class NZResult<T> : NZResult
    {
        public NZResult(int code, string description, T content) : base(code, description)
        {
            this.content = content;
        }

        public T content { get; private set; }
    }
}
