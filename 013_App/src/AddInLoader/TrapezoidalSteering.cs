/*
 * Drives an entity in a straight line to a fixed target, changing speed along a trapezoidal
 * profile; the file also supplies a built-in fixed-speed steering definition. Steer stores the
 * context, aims a direction at the target and plans up to three phases: a speed change from the
 * start velocity to a cruise velocity, a constant cruise, and a speed change to the end velocity,
 * shortened when the distance is too small. The phases then run as a chain. Each Start method sets
 * the preferred movement and schedules a calendar event whose handler starts the next phase, and
 * any phase of zero length is skipped at once. FinishMovement places the entity at the target with
 * nextMovementVelocity and reports the movement finished.
 */
using System;

namespace AddInLoader;

internal class TrapezoidalSteering : GalteZa.Extensions.ITravelSteeringBehavior
{
    /// <summary>
    /// Cast from the Location2 given to the constructor. It is used for the direction, the distance
    /// and the final starting location.
    /// </summary>
    private readonly GalteZa.FacilityLocation targetLocation;
    private GalteZa.FacilityDirection direction;
    private readonly bool orientInTheSameDirection;
    /// <summary>
    /// Start velocity of the plan. Only the constructor and OnTravelSuspended set it.
    /// </summary>
    private double currentVelocity;
    private readonly double desiredVelocity;
    /// <summary>
    /// Velocity the entity is left with in FinishMovement. It is also the requested end velocity of
    /// the profile when its sign matches desiredVelocity.
    /// </summary>
    private readonly double nextMovementVelocity;
    private readonly double desiredAcceleration;
    private readonly double desiredDeceleration;
    private readonly bool accelerationLimited;
    private readonly bool decelerationLimited;
    /// <summary>
    /// Filled by PlanProfile and read by the Start methods, including when they run later from
    /// calendar events.
    /// </summary>
    private SteeringProfile profile;
    /// <summary>
    /// Kept from Steer because the phase handlers run later from scheduled calendar events and need
    /// the same context.
    /// </summary>
    private GalteZa.Extensions.ITravelSteeringBehaviorContext context;

    /// <summary>
    /// The constructor plans nothing; all work waits until Steer supplies a context.
    /// </summary>
    public TrapezoidalSteering(Engine.Location2 targetLocation, double desiredVelocity, double nextMovementVelocity, double desiredAcceleration, double desiredDeceleration, double currentVelocity, bool orientInTheSameDirection)
    {
        this.targetLocation = (GalteZa.FacilityLocation)targetLocation;
        this.currentVelocity = currentVelocity;
        this.desiredVelocity = desiredVelocity;
        this.nextMovementVelocity = nextMovementVelocity;
        this.desiredAcceleration = desiredAcceleration;
        // Zero and positive infinity both mean no limit. PlanProfile then builds no speed-change
        // phase on that side, so the change takes no time. For example, 0 or
        // double.PositiveInfinity gives false, and 1.5 gives true.
        accelerationLimited = this.desiredAcceleration != 0 && !double.IsPositiveInfinity(this.desiredAcceleration);
        this.desiredDeceleration = desiredDeceleration;
        decelerationLimited = this.desiredDeceleration != 0 && !double.IsPositiveInfinity(this.desiredDeceleration);
        this.orientInTheSameDirection = orientInTheSameDirection;
    }

    public void Steer(GalteZa.Extensions.ITravelSteeringBehaviorContext context)
    {
        // The context must be stored first because both steps read it. The direction must exist
        // before PlanProfile starts a phase, since every movement set uses it.
        this.context = context;
        ComputeDirection();
        PlanProfile();
    }

    public void OnTravelCancelling(GalteZa.IExecutionContext context)
    {
    }

    /// <summary>
    /// PlanProfile derives startVelocity from currentVelocity, so any later Steer call plans from
    /// rest.
    /// </summary>
    public void OnTravelSuspended()
    {
        // Reset the current velocity to 0 because the entity was suspended.
        currentVelocity = 0;
    }

    public void OnTravelResumed()
    {
    }

    private void ComputeDirection()
    {
        // Calculate the direction vector with the specified length
        direction = targetLocation - context.EntityData.Location;
        // direction is first the raw offset to the target.
        var length = direction.ComputeLength();
        // At length 0 the direction stays the zero vector, and PlanProfile finishes at once
        // because the distance is also 0. Otherwise it becomes a unit vector, reversed when
        // desiredVelocity is negative, so direction times velocity still points at the target. For
        // example, offset (3,4,0) gives (0.6,0.8,0), or (-0.6,-0.8,0) for a velocity of -2.
        if (length > 0)
        {
            // Normalize the direction vector
            direction = (direction / length) * (desiredVelocity >= 0 ? 1 : -1);
        }
    }

    private void PlanProfile()
    {
        // This is the same length ComputeDirection measured, taken in the opposite direction.
        var distance = (context.EntityData.Location - targetLocation).ComputeLength();
        // Only an exact 0 takes this path; any tiny positive distance still gets a full plan.
        if (distance == 0)
        {
            // target location is the same as current location
            FinishMovement();
            return;
        }

        // When both limits are off, the whole move is one cruise at desiredVelocity. For example,
        // a distance of 10 at velocity 2 gives a cruise of 5 time units.
        if (!accelerationLimited && !decelerationLimited)
        {
            // Neither acceleration nor deceleration is limited.
            // No acceleration duration
            // Entire movement is at constant velocity of desiredVelocity
            // Total movement duration is distance/velocity
            profile = new SteeringProfile(currentVelocity, 0, 0, desiredVelocity, distance / Math.Abs(desiredVelocity), 0, 0, nextMovementVelocity);
            // This skips StartAccelerationPhase, which has nothing to do because the profile's
            // acceleration duration is 0.
            StartCruisePhase();
            return;
        }

        // A start velocity whose sign differs from desiredVelocity is treated as 0, so the plan
        // starts from rest. For example, current -1 with desired 2 gives 0. endVelocity follows
        // the same rule with nextMovementVelocity.
        var startVelocity = Math.Sign(currentVelocity) != Math.Sign(desiredVelocity) ? 0 : currentVelocity;      // initial velocity
        var cruiseVelocity = desiredVelocity;                              // constant velocity
        var endVelocity = Math.Sign(nextMovementVelocity) != Math.Sign(desiredVelocity) ? 0 : nextMovementVelocity;      // final velocity

        // A zero acceleration or duration means that phase is absent. cruiseDuration stays 0
        // unless the full profile fits.
        var firstAcceleration = 0.0;
        var firstDuration = 0.0;
        var firstDistance = 0.0;
        var secondAcceleration = 0.0;
        var secondDuration = 0.0;
        var secondDistance = 0.0;
        var cruiseDuration = 0.0;

        // Phases are planned on magnitudes. Each acceleration then takes the sign of
        // desiredVelocity.
        var startSpeed = Math.Abs(startVelocity);
        var cruiseSpeed = Math.Abs(cruiseVelocity);
        var endSpeed = Math.Abs(endVelocity);

        // Determine the speed up or slow down movement
        if (cruiseSpeed > startSpeed && accelerationLimited)
        {
            // Speed-up phase. For example, start 0, cruise 2 and acceleration 1 give a duration of
            // 2 and a distance of 0 + 0.5·1·2² = 2.
            firstAcceleration = desiredAcceleration * Math.Sign(desiredVelocity);
            firstDuration = (cruiseSpeed - startSpeed) / desiredAcceleration;
            firstDistance = (startSpeed * firstDuration) + (0.5 * desiredAcceleration * Math.Pow(firstDuration, 2));
        }
        else if (cruiseSpeed < startSpeed && decelerationLimited)
        {
            // Slow-down phase. For example, start 3, cruise 1 and deceleration 1 give a duration
            // of 2 and a distance of 3·2 − 0.5·1·2² = 4.
            firstAcceleration = -1 * desiredDeceleration * Math.Sign(desiredVelocity);
            firstDuration = (startSpeed - cruiseSpeed) / desiredDeceleration;
            firstDistance = (startSpeed * firstDuration) - (0.5 * desiredDeceleration * Math.Pow(firstDuration, 2));
        }

        if (endSpeed > cruiseSpeed && accelerationLimited)
        {
            // Second phase, from cruise speed up to a higher end speed, using the same kinematics
            // as the first phase.
            secondAcceleration = desiredAcceleration * Math.Sign(desiredVelocity);
            secondDuration = (endSpeed - cruiseSpeed) / desiredAcceleration;
            secondDistance = (cruiseSpeed * secondDuration) + (0.5 * desiredAcceleration * Math.Pow(secondDuration, 2));
        }
        else if (endSpeed < cruiseSpeed && decelerationLimited)
        {
            // Second phase, slowing to the end speed. For example, cruise 2, end 0 and
            // deceleration 2 give a duration of 1 and a distance of 2·1 − 0.5·2·1² = 1.
            secondAcceleration = -1 * desiredDeceleration * Math.Sign(desiredVelocity);
            secondDuration = (cruiseSpeed- endSpeed) / desiredDeceleration;
            secondDistance = (cruiseSpeed * secondDuration) - (0.5 * desiredDeceleration * Math.Pow(secondDuration, 2));
        }

        // If both phases fit, the remaining distance is cruised. For example, distance 10 with
        // phase distances 2 and 1 at cruise speed 2 gives (10 − 3)/2 = 3.5. Otherwise
        // cruiseDuration stays 0 and the phases are reshaped to cover the distance exactly.
        if (distance >= firstDistance + secondDistance)
        {
            // The distance is large enough for the optimal acceleration profile
            cruiseDuration = (distance - firstDistance - secondDistance) / cruiseSpeed;
        }
        else
        {
            // The distance is not large enough for the optimal acceleration profile, so adjust the profile.
            if (secondAcceleration == 0)
            {
                // The last part of the trip is constant velocity, so just adjust this constant velocity.
                if (cruiseSpeed > startSpeed)
                {
                    // The first phase alone must cover the distance, so the cruise speed becomes
                    // the speed reached at the target: v² = s² + 2ad. For example, s 0, a 1 and
                    // distance 1 give v = √2 ≈ 1.414 over 1.414 time units.
                    cruiseSpeed = Math.Sqrt(Math.Pow(startSpeed, 2) + (2 * desiredAcceleration * distance));
                    firstDuration = (cruiseSpeed - startSpeed) / desiredAcceleration;
                }
                else
                {
                    // Same as the speed-up case with deceleration: v² = s² − 2bd.
                    cruiseSpeed = Math.Sqrt(Math.Pow(startSpeed, 2) - (2 * desiredDeceleration * distance));
                    firstDuration = (startSpeed - cruiseSpeed) / desiredDeceleration;
                }
                // The magnitude is turned back into a velocity with the travel sign.
                cruiseVelocity = cruiseSpeed * Math.Sign(desiredVelocity);
            }
            else if (firstAcceleration == 0)
            {
                // There is no acceleration phase or constant velocity phase, so just adjust the slowdown phase
                if (endSpeed > cruiseSpeed)
                {
                    // Here the first phase is absent, so the second phase alone must cover the
                    // distance, starting from the cruise speed; the end speed is adjusted instead.
                    endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) + (2 * desiredAcceleration * distance));
                    secondDuration = (endSpeed - cruiseSpeed) / desiredAcceleration;
                }
                else
                {
                    endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) - (2 * desiredDeceleration * distance));
                    secondDuration = (cruiseSpeed - endSpeed) / desiredDeceleration;
                }
                // Only the end velocity changes; the cruise velocity stays as requested.
                endVelocity = endSpeed * Math.Sign(desiredVelocity);
            }
            else if (cruiseSpeed > startSpeed && cruiseSpeed > endSpeed)
            {
                // The acceleration phase is faster than the slowdown phase.
                // Solve the equations to determine the optimal velocity for the constant velocity phase of the profile
                cruiseSpeed = Math.Sqrt(((2 * distance * desiredAcceleration * desiredDeceleration) + (desiredDeceleration * Math.Pow(startSpeed, 2)) + (desiredAcceleration * Math.Pow(endSpeed, 2))) / (desiredAcceleration + desiredDeceleration));
                // The peak speed v solves (v² − s²)/(2a) + (v² − e²)/(2b) = distance. For example,
                // s = e = 0, a = b = 1 and distance 1 give v = 1, with each phase taking 1 time
                // unit and 0.5 distance.
                firstDuration = (cruiseSpeed - startSpeed) / desiredAcceleration;
                secondDuration = (cruiseSpeed - endSpeed) / desiredDeceleration;
                // A negative duration means the peak lies below the start or end speed. For
                // example, s 3, e 0, a = b = 1 and distance 1 give v ≈ 2.345, which is below 3.
                if (firstDuration < 0 || secondDuration < 0)
                {
                    // The optimal velocity is outside of the bounds of the profile, so take the next best option
                    cruiseSpeed = startSpeed;
                    // The first phase is dropped by its zero duration, while firstAcceleration
                    // keeps its value; StartAccelerationPhase checks only the duration. The second
                    // phase then covers the whole distance from the start speed.
                    firstDuration = 0;
                    // Since the previous velocity could not be reached, just determine if a slow down or speed up phase needs to happen
                    if (endSpeed > cruiseSpeed)
                    {
                        endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) + (2 * desiredAcceleration * distance));
                        secondAcceleration = desiredAcceleration * Math.Sign(desiredVelocity);
                        secondDuration = (endSpeed - cruiseSpeed) / desiredAcceleration;
                    }
                    else
                    {
                        // Continuing the example: 3 slowing over distance 1 at rate 1 gives an end
                        // speed of √7 ≈ 2.646 after about 0.354 time units.
                        endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) - (2 * desiredDeceleration * distance));
                        secondAcceleration = -1 * desiredDeceleration * Math.Sign(desiredVelocity);
                        secondDuration = (cruiseSpeed - endSpeed) / desiredDeceleration;
                    }
                    endVelocity = endSpeed * Math.Sign(desiredVelocity);
                }
                // The cruise velocity is the peak, or the start speed after the fallback.
                // cruiseDuration stays 0, so this speed lasts no time.
                cruiseVelocity = cruiseSpeed * Math.Sign(desiredVelocity);
            }
            else if (startSpeed > cruiseSpeed && endSpeed > cruiseSpeed)
            {
                // The slow down phase is faster than the acceleration phase.
                // Solve the equations to determine the optimal velocity for the constant velocity phase of the profile
                cruiseSpeed = Math.Sqrt(((-2 * distance * desiredAcceleration * desiredDeceleration) + (desiredAcceleration * Math.Pow(startSpeed, 2)) + (desiredDeceleration * Math.Pow(endSpeed, 2))) / (desiredAcceleration + desiredDeceleration));
                // The lowest speed v solves (s² − v²)/(2b) + (e² − v²)/(2a) = distance. For
                // example, s = e = 2, cruise 1, a = b = 1 and distance 2 give v = √2, with each
                // phase taking about 0.586 time units.
                firstDuration = (startSpeed - cruiseSpeed) / desiredDeceleration;
                secondDuration = (endSpeed - cruiseSpeed) / desiredAcceleration;
                // Same fallback as in the case that speeds up and then slows down: the start speed
                // is held and one phase covers the distance.
                if (firstDuration < 0 || secondDuration < 0)
                {
                    // The optimal velocity is outside of the bounds of the profile, so take the next best option
                    cruiseSpeed = startSpeed;
                    firstDuration = 0;
                    // Since the previous velocity could not be reached, just determine if a slow down or speed up phase needs to happen
                    if (endSpeed > cruiseSpeed)
                    {
                        endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) + (2 * desiredAcceleration * distance));
                        secondAcceleration = desiredAcceleration * Math.Sign(desiredVelocity);
                        secondDuration = (endSpeed - cruiseSpeed) / desiredAcceleration;
                    }
                    else
                    {
                        endSpeed = Math.Sqrt(Math.Pow(cruiseSpeed, 2) - (2 * desiredDeceleration * distance));
                        secondAcceleration = -1 * desiredDeceleration * Math.Sign(desiredVelocity);
                        secondDuration = (cruiseSpeed - endSpeed) / desiredDeceleration;
                    }
                    endVelocity = endSpeed * Math.Sign(desiredVelocity);
                }
                cruiseVelocity = cruiseSpeed * Math.Sign(desiredVelocity);
            }
            else if (cruiseSpeed > startSpeed)
            {
                // The acceleration phase is faster than the slowdown phase.
                // Solve the equations to determine the optimal velocity for the constant velocity phase of the profile.
                var reachableSpeed = Math.Sqrt(Math.Pow(startSpeed, 2) + (2 * desiredAcceleration * distance));
                // Remaining case with speed rising through both phases (start < cruise < end, both
                // at rate a). reachableSpeed is the speed reached by accelerating over the whole
                // distance.
                var reachDuration = (reachableSpeed - startSpeed) / desiredAcceleration;
                // If reachableSpeed is no higher than the cruise speed, the target is reached
                // inside the first phase, so cruise and end both take that speed and there is no
                // second phase.
                if (reachableSpeed <= cruiseSpeed)
                {
                    cruiseVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    firstDuration = reachDuration;
                    endVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    secondDuration = 0;
                }
                else
                {
                    // Otherwise the first phase is kept and the second continues at the same rate
                    // for the leftover time. For example, s 0, cruise 2, end 4, a 1 and distance 5
                    // give an end speed of √10 ≈ 3.162 and a second duration of 3.162 − 2 = 1.162.
                    endVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    secondDuration = reachDuration - firstDuration;
                }
            }
            else
            {
                // The slow down phase is faster than the acceleration phase.
                // Solve the equations to determine the optimal velocity for the constant velocity phase of the profile.
                var reachableSpeed = Math.Sqrt(Math.Pow(startSpeed, 2) - (2 * desiredDeceleration * distance));
                // Mirror of the previous case for speed falling through both phases (start >
                // cruise > end). For example, s 4, cruise 2, deceleration 1 and distance 5 give a
                // reachable speed of √6 ≈ 2.449, which is at least 2, so the whole move stays in
                // the first phase for about 1.551 time units.
                var reachDuration = (startSpeed - reachableSpeed) / desiredDeceleration;
                if (reachableSpeed >= cruiseSpeed)
                {
                    cruiseVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    firstDuration = reachDuration;
                    endVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    secondDuration = 0; 
                }
                else
                {
                    // The second phase runs at the same deceleration for the time left after the
                    // first phase.
                    endVelocity = reachableSpeed * Math.Sign(desiredVelocity);
                    secondDuration = reachDuration - firstDuration;
                }
            }
        }

        // Every shortened case leaves cruiseDuration at 0.
        profile = new SteeringProfile(startVelocity, firstAcceleration, firstDuration, cruiseVelocity, cruiseDuration, secondAcceleration, secondDuration, endVelocity);
        // The chain always enters at the acceleration phase; zero-length phases pass control on
        // synchronously.
        StartAccelerationPhase();
    }

    private void StartAccelerationPhase()
    {
        if (profile.accelerationDuration > 0)
        {
            // The trace says speed up or slow down by comparing the magnitudes of start and cruise
            // velocity.
            var format = Math.Abs(profile.startVelocity) < Math.Abs(profile.cruiseVelocity) ? AddInContexts.ResourceStrings.SpeedUpTrace() : AddInContexts.ResourceStrings.SlowDownTrace();
            var message = string.Format(format,
                context.EntityData.HierarchicalDisplayName,
                context.ExecutionInformation.ConvertToDisplayUnits(Math.Abs(profile.startAcceleration), GalteZa.DorvetecUnitType.TravelAcceleration),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelAcceleration),
                context.ExecutionInformation.ConvertToDisplayUnits(profile.accelerationDuration, GalteZa.DorvetecUnitType.Time),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.Time),
                context.ExecutionInformation.ConvertToDisplayUnits(profile.cruiseVelocity, GalteZa.DorvetecUnitType.TravelRate),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelRate));
            context.ExecutionInformation.TraceInformation(message);

            // The movement begins at startVelocity and changes at startAcceleration for
            // accelerationDuration, so it ends at cruiseVelocity.
            context.SetPreferredMovement(new GalteZa.Extensions.TravelSteeringMovement
            {
                Direction = direction,
                Velocity = profile.startVelocity,
                OrientInTheSameDirection = orientInTheSameDirection,
                Acceleration = profile.startAcceleration,
                AccelerationDuration = profile.accelerationDuration
            });

            // The handler ignores the null state and moves the chain on to the cruise phase when
            // the event fires.
            context.Calendar.ScheduleEvent(context.Calendar.TimeNow + profile.accelerationDuration, null,
                (GalteZa.CalendarEventHandler)OnAccelerationPhaseEnded);
        }
        else
        {
            StartCruisePhase();
        }
    }

    private void StartCruisePhase()
    {
        // A cruise of zero length, which every shortened profile has, goes straight to the
        // deceleration phase.
        if (profile.cruiseDuration > 0)
        {
            var message = string.Format(AddInContexts.ResourceStrings.ConstantVelocityTrace(),
                context.EntityData.HierarchicalDisplayName,
                context.ExecutionInformation.ConvertToDisplayUnits(profile.cruiseVelocity, GalteZa.DorvetecUnitType.TravelRate),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelRate));
            context.ExecutionInformation.TraceInformation(message);

            // Zero acceleration keeps cruiseVelocity constant until the scheduled event.
            context.SetPreferredMovement(new GalteZa.Extensions.TravelSteeringMovement
            {
                Direction = direction,
                Velocity = profile.cruiseVelocity,
                OrientInTheSameDirection = orientInTheSameDirection,
                Acceleration = 0.0,
                AccelerationDuration = 0.0
            });

            context.Calendar.ScheduleEvent(context.Calendar.TimeNow + profile.cruiseDuration, null,
                (GalteZa.CalendarEventHandler)OnCruisePhaseEnded);
        }
        else
        {
            StartDecelerationPhase();
        }
    }

    private void StartDecelerationPhase()
    {
        // The second phase may speed up or slow down; its name comes from the profile field only.
        if (profile.decelerationDuration > 0)
        {
            // The trace reports endVelocity as the speed reached, and its wording comes from
            // comparing the magnitudes of cruise and end.
            var format = Math.Abs(profile.cruiseVelocity) < Math.Abs(profile.endVelocity) ? AddInContexts.ResourceStrings.SpeedUpTrace() : AddInContexts.ResourceStrings.SlowDownTrace();
            var message = string.Format(format,
                context.EntityData.HierarchicalDisplayName,
                context.ExecutionInformation.ConvertToDisplayUnits(Math.Abs(profile.decelerationAcceleration), GalteZa.DorvetecUnitType.TravelAcceleration),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelAcceleration),
                context.ExecutionInformation.ConvertToDisplayUnits(profile.decelerationDuration, GalteZa.DorvetecUnitType.Time),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.Time),
                context.ExecutionInformation.ConvertToDisplayUnits(profile.endVelocity, GalteZa.DorvetecUnitType.TravelRate),
                context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelRate));
            context.ExecutionInformation.TraceInformation(message);

            // The movement starts from cruiseVelocity and applies decelerationAcceleration over
            // decelerationDuration.
            context.SetPreferredMovement(new GalteZa.Extensions.TravelSteeringMovement
            {
                Direction = direction,
                Velocity = profile.cruiseVelocity,
                OrientInTheSameDirection = orientInTheSameDirection,
                Acceleration = profile.decelerationAcceleration,
                AccelerationDuration = profile.decelerationDuration
            });

            context.Calendar.ScheduleEvent(context.Calendar.TimeNow + profile.decelerationDuration, null, (GalteZa.CalendarEventHandler)OnDecelerationPhaseEnded);
        }
        else
        {
            FinishMovement();
        }
    }

    private void FinishMovement()
    {
        // Arrived to the target location.
        var arrivedMessage = string.Format(AddInContexts.ResourceStrings.ArrivedTrace(),
            context.EntityData.HierarchicalDisplayName,
            context.ExecutionInformation.ConvertToDisplayUnits(targetLocation.X, GalteZa.DorvetecUnitType.Length),
            context.ExecutionInformation.ConvertToDisplayUnits(targetLocation.Y, GalteZa.DorvetecUnitType.Length),
            context.ExecutionInformation.ConvertToDisplayUnits(targetLocation.Z, GalteZa.DorvetecUnitType.Length),
            context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.Length));
        context.ExecutionInformation.TraceInformation(arrivedMessage);

        var velocityMessage = string.Format(AddInContexts.ResourceStrings.FinalVelocityTrace(),
            context.EntityData.HierarchicalDisplayName,
            context.ExecutionInformation.ConvertToDisplayUnits(nextMovementVelocity, GalteZa.DorvetecUnitType.TravelRate),
            context.ExecutionInformation.GetDisplayUnitLabel(GalteZa.DorvetecUnitType.TravelRate));
        context.ExecutionInformation.TraceInformation(velocityMessage);

        // The final movement sets the starting location to the target and uses
        // nextMovementVelocity, not profile.endVelocity. The two can differ when the signs
        // disagree or when the profile was shortened.
        context.SetPreferredMovement(new GalteZa.Extensions.TravelSteeringMovement
        {
            SetStartingLocation = true,
            StartingLocation = targetLocation,
            Direction = direction,
            Velocity = nextMovementVelocity,
            OrientInTheSameDirection = orientInTheSameDirection,
            Acceleration = 0.0,
            AccelerationDuration = 0.0
        });

        // MovementFinished is called only after the final movement has been set.
        context.MovementFinished();
    }

    /// <summary>
    /// Calendar callbacks ignore their state argument; each one only advances the chain.
    /// </summary>
    private void OnAccelerationPhaseEnded(object state)
    {
        StartCruisePhase();
    }

    private void OnCruisePhaseEnded(object state)
    {
        StartDecelerationPhase();
    }

    private void OnDecelerationPhaseEnded(object state)
    {
        FinishMovement();
    }

    /// <summary>
    /// The three phases of one plan: start velocity with acceleration and duration, cruise velocity
    /// with duration, and the second phase's acceleration and duration ending at endVelocity. A
    /// duration of 0 means that phase is skipped.
    /// </summary>
    private struct SteeringProfile
    {
        public readonly double startVelocity;
        public readonly double startAcceleration;
        public readonly double accelerationDuration;
        public readonly double cruiseVelocity;
        public readonly double cruiseDuration;
        public readonly double decelerationAcceleration;
        public readonly double decelerationDuration;
        public readonly double endVelocity;

        public SteeringProfile(double startVelocity, double startAcceleration, double accelerationDuration, double cruiseVelocity, double cruiseDuration, double decelerationAcceleration, double decelerationDuration, double endVelocity)
        {
            this.startVelocity = startVelocity;
            this.startAcceleration = startAcceleration;
            this.accelerationDuration = accelerationDuration;
            this.cruiseVelocity = cruiseVelocity;
            this.cruiseDuration = cruiseDuration;
            this.decelerationAcceleration = decelerationAcceleration;
            this.decelerationDuration = decelerationDuration;
            this.endVelocity = endVelocity;
        }
    }
}

/// <summary>
/// The steering a traveler uses when none is set (TravelSteeringType adds it before the loaded
/// definitions): the traveler moves at a fixed speed, its desired speed, in the direction it is
/// heading, with no acceleration phases. It takes no properties.
/// </summary>
internal class DefaultTravelSteeringDefinition : GalteZa.Extensions.ITravelSteeringBehaviorDefinition
{
    /// <summary>
    /// The definition's fixed id. The product's own value is not in the source; this is a new GUID.
    /// </summary>
    public static readonly Guid TypeId = new Guid("AE05BAAC-67AB-4F8B-9157-BB0FC6263C68");

    /// <summary>
    /// The name shown for this steering type.
    /// </summary>
    public string Name => "Fixed Movement Speed";

    public Guid UniqueID => TypeId;

    public void DefineSchema(GalteZa.IPropertyDefinitions schema)
    {
    }

    /// <summary>
    /// The properties and context are ignored, and each call returns a new behavior.
    /// </summary>
    public GalteZa.Extensions.ITravelSteeringBehavior CreateTravelSteeringBehavior(GalteZa.IPropertyReaders properties, GalteZa.Extensions.ITravelSteeringBehaviorCreationContext context)
    {
        return new FixedSpeedSteering();
    }

    /// <summary>Sets one movement: the traveler's heading at its desired speed, kept until the travel ends.</summary>
    private class FixedSpeedSteering : GalteZa.Extensions.ITravelSteeringBehavior
    {
        /// <summary>
        /// Unlike TrapezoidalSteering, this behavior schedules no events and never calls
        /// MovementFinished. It keeps the entity's own direction instead of aiming at a target.
        /// </summary>
        public void Steer(GalteZa.Extensions.ITravelSteeringBehaviorContext context)
        {
            context.SetPreferredMovement(new GalteZa.Extensions.TravelSteeringMovement
            {
                Direction = context.EntityData.UnitDirection,
                Velocity = context.EntityData.DesiredVelocity,
                OrientInTheSameDirection = true,
                Acceleration = 0.0,
                AccelerationDuration = 0.0
            });
        }

        public void OnTravelCancelling(GalteZa.IExecutionContext context)
        {
        }

        public void OnTravelSuspended()
        {
        }

        public void OnTravelResumed()
        {
        }
    }
}
