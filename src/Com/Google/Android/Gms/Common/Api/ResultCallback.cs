/*
 * Declares a generic callback that receives a Result-constrained value.
 */
namespace Com.Google.Android.Gms.Common.Api {
public interface ResultCallback<R> where R: Result {
	void onResult(R result);    

}
}
