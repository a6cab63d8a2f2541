/*
 * Declares the contract for results that report a Status object.
 */
namespace Com.Google.Android.Gms.Common.Api {
public interface Result {
    
    Status getStatus();

}
}
