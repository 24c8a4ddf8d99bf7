/*
 * Smooths a stream of float or Vector2 samples with double exponential smoothing and extrapolates
 * them ahead. BaseFilter holds the smoothing factor, which the constructor and set_alpha both
 * raise to at least 0.0001, and a flag that records whether any sample has been seen. Each
 * subclass keeps its own first-order value S and second-order value S_prime. Callers must call
 * observe at least once before predict, which throws otherwise. Reset clears only the flag, so the
 * next observe reseeds both values.
 */
using UnityEngine;

public class BaseFilter
{
    private const float MIN_DES_ALPHA = 0.0001f;

    protected float alpha;
    protected bool has_observations;

    public BaseFilter(float _alpha = 1.0f)
    {
        alpha = _alpha;
        has_observations = false;

        if (_alpha < MIN_DES_ALPHA)
        {
            alpha = MIN_DES_ALPHA;
        }
    }

    public void set_alpha(float _alpha)
    {
        if (_alpha < MIN_DES_ALPHA)
        {
            _alpha = MIN_DES_ALPHA;
        }
        alpha = _alpha;
    }

    public void reset()
    {
        has_observations = false;
    }

    public bool can_predict()
    {
        return has_observations;
    }
}


/// <summary>
/// Vector2 Unity type for 2D movement
/// </summary>
public class DoubleExponentialFilterVector2 : BaseFilter
{
    protected Vector2 S;
    protected Vector2 S_prime;

    public DoubleExponentialFilterVector2(float _alpha = 1.0f) : base(_alpha)
    {
        
    }

    /// <summary>
    /// The first sample seeds both S and S_prime. Later samples blend in by alpha, and S_prime
    /// smooths the already updated S. With alpha 0.5, samples 10 then 20 give S 15 and S_prime
    /// 12.5.
    /// </summary>
    public void observe(Vector2 x)
    {
        if (!has_observations)
        {
            S = x;
            S_prime = x;
            has_observations = true;
        }
        else
        {
            S = x * alpha + S * (1 - alpha);
            S_prime = S * alpha + S_prime * (1 - alpha);
        }
    }

    /// <summary>
    /// Forecasts tau steps ahead as (2 + k)·S − (1 + k)·S_prime with k = alpha·tau/(1 − alpha). It
    /// evaluates this at the floor and ceiling of tau and blends the two by the fraction. With
    /// alpha 0.5, S 10, S_prime 8 and tau 1.5, the two points are 14 and 16, giving 15.
    /// </summary>
    public Vector2 predict(float tau = 0.0f)
    {
        if (!has_observations)
        {
            throw new System.Exception("DoubleExponentialFilterFloat::predict(): zero observations");
        }
        // Alpha 1 returns S directly, since the formula below divides by 1 − alpha.
        if (alpha == 1.0) return S;

        float floor = Mathf.Floor(tau);
        float ceil = Mathf.Ceil(tau);
        float mantissa = tau - floor;
		
		Vector2 fl = (2 + alpha * floor / (1 - alpha)) * S - (1 + alpha * floor / (1 - alpha)) * S_prime;
		Vector2 ce = (2 + alpha * ceil / (1 - alpha)) * S - (1 + alpha * ceil / (1 - alpha)) * S_prime;

		return getInterpolated(fl, ce, mantissa);
		
    }
	
	private Vector2 getInterpolated(Vector2 self, Vector2 pnt, float p)
	{
		return new Vector2(self.x * (1 - p) + pnt.x * p, self.y * (1 - p) + pnt.y * p);
	}
}


/// <summary>
/// Float type object
/// </summary>
public class DoubleExponentialFilterFloat : BaseFilter
{
    protected float S;
    protected float S_prime;

    public DoubleExponentialFilterFloat(float _alpha = 1.0f) : base(_alpha)
    {

    }

    public void observe(float x)
    {
        if (!has_observations)
        {
            S = x;
            S_prime = x;
            has_observations = true;
        }
        else
        {
            S = x * alpha + S * (1 - alpha);
            S_prime = S * alpha + S_prime * (1 - alpha);
        }
    }

    /// <summary>
    /// Same forecast and early return as the Vector2 filter, with the interpolation written inline.
    /// </summary>
    public float predict(float tau = 0.0f)
    {
        if (!has_observations)
        {
            throw new System.Exception("DoubleExponentialFilter<T>::predict(): zero observations");
        }
        if (alpha == 1.0f) return S;

        float floor = Mathf.Floor(tau);
        float ceil = Mathf.Ceil(tau);
        float mantissa = tau - floor;
		
	float a = (2 + alpha * floor / (1 - alpha)) * S - (1 + alpha * floor / (1 - alpha)) * S_prime;
        float b = (2 + alpha * ceil / (1 - alpha)) * S - (1 + alpha * ceil / (1 - alpha)) * S_prime;
        return a * (1 - mantissa) + b * mantissa;
    }
}
