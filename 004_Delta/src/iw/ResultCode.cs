namespace iw {
/// <summary>
/// Result of a world request (join, personal chat answer); travels as a 32-bit integer.
/// </summary>
public enum ResultCode
{
	RESULTCODE_SUCCESS = 0,
	RESULTCODE_FAIL = 1,
	RESULTCODE_NOT_ALLOWED = 2,
	RESULTCODE_WORLD_NOT_FOUND = 3,
}
} // namespace iw
