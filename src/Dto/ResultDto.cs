/*
 * Outcome holder with a success flag, an optional message and an integer state code.
 */
namespace Elbenor.Dto;

public class ResultDto
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public int State { get; set; }
}
