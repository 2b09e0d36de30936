/*
 * Simulates one car's straight-line motion. Precalculate turns the car record into per-gear force
 * and RPM tables, and Reset clears the run state. Update is then stepped with the frame time: it
 * picks traction, subtracts air drag and friction, integrates speed and derives engine RPM.
 * BeginUseNitro multiplies traction for a limited time.
 */
using UnityEngine;
using System.Collections;

namespace CyroNor.TunerLife
{
	public class RaceCarParameters
	{
		private const float AIR_DENSITY = 1.25f;

		public float Acceleration;
		public float Mass;
		public float AirForceCoef;
		public float[] ForcesNormal;
		public float[] ForcesReduced;
		public float[] TireGears;
		public int MinRPM = 740;
		public int MaxRPM = 7000;
		public int DamageRPM = 7000;
		public float ForceFriction;

		private int mGear;
		public float mSpeed;

		public int NumGears;
		public bool Throttle;
		public bool RPMLimiter;
		public int ExtraTractionMinRPM;
		public int ExtraTractionMaxRPM;
		public int RPM;
		public int CalculatedRPM;
		public int[] ShiftRPMs;

		// Nitro
		public bool Nitro;
		public bool NitroFull;
		public bool NitroBeingUsed;
		public bool NitroUsed;

		public float Reached100kmhTime;

		private float mNitroUseTimeLeft;

		public int Gear {
			get {
				return mGear;
			}
			set {
				mGear = value;
				// The gear is clamped to 0..NumGears; gear 0 gets no traction, and its RPM moves
				// on its own.
				if (mGear > NumGears) 
					mGear = NumGears;
				else if (mGear < 0)
					mGear = 0;
			}
		}

		public float Speed {
			get {
				return mSpeed;
			}
			
			set {
				mSpeed = value;
			}
		}
		
		public void Reset() {
			Speed = 0;
			Acceleration = 0;
			mGear = 1;
			Throttle = false;
			RPMLimiter = false;
			Reached100kmhTime = 0;
			RPM = CalculatedRPM = MinRPM;
			Nitro = false;
			NitroUsed = false;
			NitroBeingUsed = false;
			mNitroUseTimeLeft = 0;
		}
		
		public void Update(float delta_time, float start_time, bool race_ended) {
			float force;
			if (mGear > 0 && Throttle)
			{
				force = RPMLimiter ? ForcesReduced[mGear - 1] : ForcesNormal[mGear - 1];
			}
			else
			{
				force = 0;
			}

			// Drag uses speed capped at 99, so drag stops growing past that speed.
			float airspeed = Mathf.Min(Speed, 99.0f);	// Условный потолок скорости. Физическая корректность при этом не важна, в геймплей это не выходит
			float fair = AirForceCoef * airspeed * airspeed;
			float ffriction = ForceFriction;

			// In neutral, off throttle, on the limiter or after the finish, friction becomes a
			// large multiple. With Mass 1000, ForceFriction is 14, which gives 3584 when coasting,
			// 7168 on the limiter and 14336 after the finish.
			if (mGear <= 0 || RPMLimiter || race_ended || !Throttle) {
				if (race_ended) {
					ffriction = (int)ForceFriction << 10;
				}
				else if (RPMLimiter) {
					ffriction = (int)ForceFriction << 9;
					// The limiter stays on until RPM drops below DamageRPM.
					if (RPM < DamageRPM) {
						RPMLimiter = false;
					}
				}
				else {
					ffriction = (int)ForceFriction << 8;
				}
			}
			else if (Throttle) {
				// Traction follows RPM: reduced at idle, rising linearly to normal at
				// ExtraTractionMinRPM, flat up to ExtraTractionMaxRPM, then falling toward reduced
				// at MaxRPM. With MinRPM 740 and ExtraTractionMinRPM 3000, 1870 RPM gives the
				// midpoint of reduced and normal.
				if (CalculatedRPM <= MinRPM) {
					force = ForcesReduced[mGear - 1];
				}
				else if (CalculatedRPM < ExtraTractionMinRPM && ExtraTractionMinRPM > MinRPM) {
					force = ForcesReduced[mGear - 1] + (ForcesNormal[mGear - 1] - ForcesReduced[mGear - 1]) * (CalculatedRPM - MinRPM) / (ExtraTractionMinRPM - MinRPM);
				}
				else if (CalculatedRPM <= ExtraTractionMaxRPM) {
					force = ForcesNormal[mGear - 1];
				}
				else {
					force = ForcesNormal[mGear - 1] + (ForcesReduced[mGear - 1] - ForcesNormal[mGear - 1]) * (CalculatedRPM - ExtraTractionMaxRPM) / (MaxRPM - ExtraTractionMaxRPM);
				}
			}

			if (Nitro)
			{
				// изменение общей картины. Идея - использовать столько за раз, сколько хочешь, но быстрее истощаешь запас энергии
				if (!RPMLimiter)
				{
					force *= Global.Server.Race.nitroForceCoef;
				}
				
				mNitroUseTimeLeft -= delta_time;
				if (mNitroUseTimeLeft <= 0)
				{
					Nitro = false;
				}
			}
			

			// On the limiter, any net forward push becomes a braking force of 2 m/s².
			force = force - ffriction - fair;
			if (RPMLimiter && force > 0) {
				// почти полный рестарт двигателя с холостых оборотов
				force = -(2.0f * Mass);
			}
			Acceleration = force / Mass;
			Speed += Acceleration * delta_time;
			if (Speed < 0) {
				Speed = 0;
			}

			// 100 km/h is 27.78 m/s; the race time is recorded the first time this speed is
			// crossed.
			if (Reached100kmhTime <= 0 && Speed >= 100.0 / 3.6) {
				Reached100kmhTime = RaceState.RaceTime;
			}
			
			if (mGear > 0) {
				// In gear, RPM follows speed through TireGears. In gear 0 it climbs 10000 per
				// second with throttle and falls 6000 per second otherwise, never going below
				// MinRPM.
				CalculatedRPM = (int)(Speed * TireGears[mGear - 1]);
			}
			else {
				if (Throttle && !RPMLimiter) {
					CalculatedRPM += (int)(10000.0f * delta_time);
				}
				else {
					CalculatedRPM -= (int)(6000.0f * delta_time);
				}
				
				if (CalculatedRPM < MinRPM) {
					CalculatedRPM = MinRPM;
				}
			}
		}

		public void BeginUseNitro()
		{
			Nitro = true;
			NitroFull = false;
			NitroUsed = true;
			// Update keeps Nitro on until this many seconds of delta_time have passed.
			mNitroUseTimeLeft = Global.Server.Race.nitroTime;
		}
		
		public void Precalculate(ExpandoObject car) {
			Mass = System.Convert.ToSingle(car["mass"]);
			// This is the drag term cx · ρ · A / 2 with ρ = 1.25, so Update's air force is this
			// value times speed squared.
			AirForceCoef = System.Convert.ToSingle(car["cx"]) * AIR_DENSITY * System.Convert.ToSingle(car["crossSect"]) /  2.0f;
			MinRPM = System.Convert.ToInt32(car["rpmMin"]);
			MaxRPM = System.Convert.ToInt32(car["rpmMax"]);
			DamageRPM = System.Convert.ToInt32(car["rpmDamage"]);
			ExtraTractionMinRPM = System.Convert.ToInt32(car["rpmExtraMin"]);
			ExtraTractionMaxRPM = System.Convert.ToInt32(car["rpmExtraMax"]);
			NumGears = System.Convert.ToInt32(car["numTransmissions"]);
			// первый фактор - радиус колеса, второй - соотношение в дифференциале
			float[] factors = (float[])((System.Collections.ArrayList)car["transmissions"]).ToArray(typeof(float));
			
			ForcesReduced = new float[NumGears];
			ForcesNormal = new float[NumGears];
			TireGears = new float[NumGears];

			// Converts a diameter in inches to a radius in metres: 17 gives 0.2159.
			float tire_radius = System.Convert.ToSingle(car["wheelDiameter"]) * 2.54f / 100f / 2.0f;
			float max_force = System.Convert.ToSingle(car["engineMoment"]) / tire_radius;
			// Converts m/s into wheel revolutions per minute; multiplied by a gear's overall ratio
			// it gives engine RPM.
			float tire_gears_mult = 60 / (tire_radius * 2 * Mathf.PI);
			
			float traction_multiplier = 1.5f;
			// The grip cap is half the weight times 1.5, plus a share of each gear's force.
			float wheel_normal_reaction = Mathf.Round(9.8f * Mass / 2.0f * traction_multiplier);
			float fwheel_normal_reaction = traction_multiplier * 0.3f / 2.7f;
			
			float kpd = System.Convert.ToSingle(car["transmissionKPD"]);
			if (float.IsNaN(kpd) || kpd < 0.1)
			{
				kpd = 0.75f;
			}
			
			float first_factor = factors[0];
			for (int i = 0; i < NumGears; ++i) {
				float second_factor = factors[i+1] * first_factor;
				// Normal force is torque over radius, times the overall ratio, times kpd (0.75 if
				// kpd is below 0.1), capped by grip. The reduced force is half of that under the
				// same cap.
				float calc_force = Mathf.Round(max_force * second_factor * kpd);
				float max_force_normal = wheel_normal_reaction + Mathf.Round(calc_force * fwheel_normal_reaction);
				
				ForcesNormal[i] = (calc_force > max_force_normal) ? max_force_normal : calc_force;
				
				calc_force /= 2;
				ForcesReduced[i] = (calc_force > max_force_normal) ? max_force_normal : calc_force;
				
				TireGears[i] = tire_gears_mult * second_factor;
			}

			ForceFriction = Mass * 0.014f;

			ShiftRPMs = new int[NumGears];
			for (int i = 0; i < NumGears - 1; i ++)
			{
				// The shift point is where this gear's falling force meets the next gear's normal
				// force, kept within ExtraTractionMaxRPM..MaxRPM. The top gear shifts at
				// DamageRPM.
				ShiftRPMs[i] = (int)Mathf.Max(ExtraTractionMaxRPM, Mathf.Min(MaxRPM, ExtraTractionMaxRPM + (ForcesNormal[i + 1] - ForcesNormal[i]) * (MaxRPM - ExtraTractionMaxRPM) / (ForcesReduced[i] - ForcesNormal[i])));
			}
			ShiftRPMs[NumGears - 1] = DamageRPM;
		}
	}
}
