// Stands in for iOS Native's SA.Common.Models.Result and Error: the outcome of a GameKit call.
namespace SA.Common.Models
{
	public class Error
	{
		public Error(int _code, string _description)
		{
			Code = _code;
			Description = _description;
		}

		public int Code { get; private set; }
		public string Description { get; private set; }
	}

	public class Result
	{
		public Result()
		{
		}

		public Result(Error _error)
		{
			Error = _error;
		}

		public Error Error { get; private set; }

		public bool IsSucceeded
		{
			get { return Error == null; }
		}

		public bool IsFailed
		{
			get { return Error != null; }
		}
	}
}
