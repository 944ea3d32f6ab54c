/*
 * Serializable data holding a subscription's game type, ids, doubling flags, and min/max limits
 * for rate, moves, rate factor and points.
 */
using System;

[Serializable]
public class SubscriptionData
{
	public int game_type;

	public long id;

	public long user_id;

	public long club_id;

	public float start_rate;

	public float end_rate;

	public int min_moves;

	public int max_moves;

	public bool doubled;

	public bool no_doubled;

	public int min_rate_factor;

	public int max_rate_factor;

	public int min_points;

	public int max_points;
}
