namespace Elbenor.Dto
{
	public class InfoImage
	{
		public string? ImageUrl { get; set; }
		public string? Copyright { get; set; }
	}
}
