/*
 * Simulates one entrant's transponder passings in a race. runRace first creates a start hit from
 * the grid position or a random delay, then one hit per lap, and reports each to the timing
 * interface with the lap time and the running cumulative time. Race settings must be set, through
 * the long constructor or the properties, before runRace is called. In real-time mode each
 * generated time also blocks the calling thread for that many milliseconds.
 */
using System;

// references to the Tranx Timing Service Client .NET library
using ObriNoService.Client;
using ObriNoService.Contracts;

namespace TranxDecoderSimulator
{
    class Entrant
    {
        private ITimingInterface timingInterface;
        private RaceEntrant ent;
        private float speedRating;
        private float consistency;

        /// <summary>
        /// A single generator shared by all entrants, seeded once from the current millisecond in
        /// the static constructor.
        /// </summary>
        private static Random rnd;
        private const float firstLapFactor = 1.1F;

        static Entrant()
        {
            rnd = new Random(DateTime.Now.Millisecond);
        }

        public Entrant(RaceEntrant ent, float speedRating, float consistency, ITimingInterface timingInterface)
        {
            this.timingInterface = timingInterface;
            this.ent = ent;
            this.speedRating = speedRating;
            this.consistency = consistency;
        }

        public Entrant(RaceEntrant ent, float speedRating, float consistency, ITimingInterface timingInterface, int raceNo, int nbrLaps, int lapRecord, int startPos, bool runInRealTime) 
            : this (ent, speedRating, consistency, timingInterface)
        {
            this.raceNo = raceNo;
            this.nbrLaps = nbrLaps;
            this.lapRecord = lapRecord;
            this.startPos = startPos;
            this.runInRealTime = runInRealTime;
        }

        private int raceNo;
        public int RaceNo
        {
            get { return raceNo; }
            set { raceNo = value; }
        }

        private int nbrLaps;
        public int NbrLaps
        {
            get { return nbrLaps; }
            set { nbrLaps = value; }
        }

        private int lapRecord;
        public int LapRecord
        {
            get { return lapRecord; }
            set { lapRecord = value; }
        }

        private int startPos;
        public int StartPos
        {
            get { return startPos; }
            set { startPos = value; }
        }

        private bool runInRealTime;
        public bool RunInRealTime
        {
            get { return runInRealTime; }
            set { runInRealTime = value; }
        }

        /// <summary>
        /// After runRace, index 0 holds the start hit and indexes 1 to nbrLaps hold the laps; it
        /// stays null until then.
        /// </summary>
        private Hit[] hits;
        public Hit[] Hits
        {
            get
            {
                    return hits;
            }
        }

        public void runRace()
        {

            // create the array of hits
            this.hits = new Hit[nbrLaps+1];

            int cumCode = 0;

            // start
            hits[0] = calcStartHit(startPos);
            cumCode = hits[0].Timestamp;

            // The start time is passed both as the lap time and as the cumulative time, so later
            // cumulative values include the start offset.
            timingInterface.hit(
                ent.Transponder,
                ent.ClassCode,
                ent.Number,
                raceNo,
                cumCode, // provisional start lap time
                cumCode // cum time at start
            );

            // first lap
            int lapCode = generateLaptime(lapRecord);
            // The first lap is made 10% slower, so 50000 becomes 55000.
            lapCode = (int)Math.Floor(lapCode * firstLapFactor);
            cumCode += lapCode;
            hits[1] = new Hit(ent.Transponder, lapCode);
            timingInterface.hit(
                ent.Transponder,
                ent.ClassCode,
                ent.Number,
                raceNo,
                lapCode,
                cumCode
            );

            // rest of laps
            for (int i = 2; i <= nbrLaps; i++)
            {
                lapCode = generateLaptime(lapRecord);
                cumCode += lapCode;
                hits[i] = new Hit(ent.Transponder, lapCode);
                timingInterface.hit(
                    ent.Transponder,
                    ent.ClassCode,
                    ent.Number,
                    raceNo,
                    lapCode,
                    cumCode
                );
            }
        }

        internal Hit calcStartHit(int startPos)
        {
            // start
            int code = 0;
            // This tests the StartPos property, not the parameter. Two cars share each grid
            // column, so position 3 gives column 2 and code 100, and position 4 gives 100 plus 20,
            // which is 120.
            if (StartPos > 0) // starting grid
            {
                int columnWidth = 100;
                int col = (int)Math.Ceiling(startPos / 2.0);
                code = (col - 1) * columnWidth;
                if (startPos % 2 == 0) code += columnWidth / 5;
            }
            else
            {
                // Without a grid position, the start is a random value from 0 to 59999.
                code = rnd.Next(0, 60000);
                Console.WriteLine("start lap for entrant: {0} = {1}", ent.Number, code);
            }
            // A zero code skips the sleep.
            if (runInRealTime && code > 0) System.Threading.Thread.Sleep(code);
            return new Hit(ent.Transponder, code);
        }

        internal int generateLaptime(int lapRecord)
        {
            // The upper bound of Random.Next is exclusive. With lapRecord 40000, speedRating 1.05
            // and consistency 1.1, minLap is 42000, maxLap is 46200, and lap falls in 42000–46199.
            // A consistency below 1 makes maxLap smaller than minLap, and Next then throws
            // ArgumentOutOfRangeException.
            int minLap = (int)Math.Floor(lapRecord * speedRating);
            int maxLap = (int)Math.Floor(minLap * consistency);
            int lap = rnd.Next(minLap, maxLap);
            if (runInRealTime && lap > 0) System.Threading.Thread.Sleep(lap);
            return lap;
        }

    }
}
