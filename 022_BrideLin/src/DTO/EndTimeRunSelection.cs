/*
 * Time units listed out of size order, so Hours is 0.
 */
namespace BrideLin.DTO;
public enum EndTimeRunSelection { Hours, Minutes, Seconds, Days, Weeks };
